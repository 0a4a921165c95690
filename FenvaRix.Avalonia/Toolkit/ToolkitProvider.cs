/*
 * Gathers device, configuration and version services into one provider for the lesson-observation
 * toolkit UI. The constructor parameters are captured as fields, and the DF16 binding provider is
 * built once from three of them when the provider is constructed. The status view model is
 * assembled on demand from the device service and configuration. The shortcut repair relaunches
 * the running executable with elevation rather than doing the work in this process.
 */
using global::FenvaRix.Avalonia.DF16BindingTools;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Version;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace FenvaRix.Avalonia.Toolkit;

/// <summary>
/// 观课工具箱功能提供程序
/// </summary>
public class ToolkitProvider(IDeviceService deviceService, IGarvifenDeviceService garvifenDeviceService,
    IConfigurationService configurationService, IServiceDiscoveryManager serviceDiscoveryManager, IPlatformImplVersionService versionService)
{
    private readonly IDeviceService _deviceService = deviceService;
    private readonly IPlatformImplVersionService _versionService = versionService;

    /// <summary>
    /// 获取当前客户端版本
    /// </summary>
    public string Version => _versionService.AppVersion;

    /// <summary>
    /// DF16绑定工具
    /// </summary>
    public DF16BindingProvider BindingProvider { get; } = new DF16BindingProvider(deviceService, garvifenDeviceService, serviceDiscoveryManager);

    /// <summary>
    /// 是否通过适配性验证
    /// </summary>
    public bool IsAdaptedDevice => _deviceService.IsAdaptedDevice;

    /// <summary>
    /// Also read by the status view model to choose its environment label.
    /// </summary>
    public IConfigurationService ConfigurationService { get; } = configurationService;

    /// <summary>
    /// 创建状态监视视图模型
    /// </summary>
    public async Task<DeviceStatusControlViewModel> CreateDeviceStatusControlViewModelAsync()
    {
        // The result may be null, so every field taken from it below falls back to placeholder
        // text.
        var iotServiceInfo = await _deviceService.GetIotServiceInfoAsync(false);
        var bindingInfo = _deviceService.GetDFDeviceBindingInfo();
        // A null, empty or whitespace-only MSN is shown as "未绑定" instead of a blank value.
        var boundDf16Msn = string.IsNullOrWhiteSpace(bindingInfo.Df16Msn) ? "未绑定" : bindingInfo.Df16Msn;

        return new DeviceStatusControlViewModel()
        {
            BoundDf16Msn = boundDf16Msn,
            MachineModel = _deviceService.MachineModel ?? "无法识别",
            DeviceId = iotServiceInfo?.DeviceId ?? "未绑定",
            SchoolName = iotServiceInfo?.SchoolInfo?.SchoolName ?? "未绑定学校",
            SchoolCode = iotServiceInfo?.SchoolInfo?.SchoolCode ?? "----",
            DevelopmentEnvironment = ConfigurationService.Debug.UseTestEnvironment ? "测试环境" : "正式环境"
        };
    }

    /// <summary>
    /// Starts a separate elevated copy of this program and returns without waiting for it to
    /// finish.
    /// </summary>
    public void CreateShortcut()
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                // 当前可执行程序名
                FileName = Environment.ProcessPath,
                // 命令行参数
                Arguments = "--fix-shortcut",
                UseShellExecute = true,
                // 以管理员身份运行
                Verb = "runas"
            };
            // Any exception thrown while starting the process, such as the user declining the
            // elevation prompt, is logged and not passed to the caller.
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            Log.Error("创建桌面快捷方式失败", ex);
        }
    }
}
