/*
 * Holds the device's model and identity flags, and passes network, IoT, DF16 binding and
 * media-device queries to the configuration service, MacInfoProvider and platform services. The
 * constructor runs InitializeMachineInfo, which sets flags at once. When no --device-type argument
 * is given, it also starts a background poll of the UDI model endpoint, so MachineModel and the
 * flags derived from it can change after construction. UpdateMachineModel turns a model into flags
 * for both the argument path and the poll, and can also be called from outside. It only switches
 * IsAdaptedDevice, IsFlagshipDevice and IsVelsatecMachine on, while Is7GenMachine is recomputed on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using CalleLio.Communication;
using CalleLio.Configuration;
using CalleLio.Logging;
using CalleLio.Platforms.Device;
using CalleLio.Platforms.Media;
using CalleLio.Utils;
using Sytazo.Mcu;
using CalleLio.Device.Providers;

namespace CalleLio.Device;

/// <summary>
/// 设备服务接口实现
/// </summary>
internal sealed class DeviceService : IDeviceService
{
    readonly IUdiService _udiService;

    readonly IConfigurationService _configurationService;

    readonly IPlatformImplMediaCaptureService _mediaCaptureService;

    readonly IPlatformImplIotInfoService _iotInfoService;

    readonly MacInfoProvider _macInfoProvider = new MacInfoProvider();

    /// <summary>
    /// Makes the first GetMacFromSystem call of this instance query the system even if a MAC is
    /// already saved in configuration.
    /// </summary>
    private bool _isFirstReadMac = true;
    private bool _isAdaptedDevice;

    /// <summary>
    /// Guards IsAdaptedDevice, which can be set both from the constructor thread and from the
    /// background model poll.
    /// </summary>
    private readonly object _adaptedDeviceLock = new();


    public DeviceService(
        IUdiService udiService,
        IConfigurationService configurationService,
        IPlatformImplMediaCaptureService mediaCaptureService,
        IPlatformImplIotInfoService iotInfoService)
    {
        _udiService = udiService;
        _iotInfoService = iotInfoService;
        _mediaCaptureService = mediaCaptureService;
        _configurationService = configurationService;

        // Must run after the dependencies are assigned, because it reads configuration and the IoT
        // service; its exceptions are caught and logged inside, so they do not escape the
        // constructor.
        InitializeMachineInfo();
        Log.Message("[服务初始化] [DeviceService] 设备服务已加载");
    }

    /// <summary>
    /// 机器序列号
    /// 从系统或外部设置
    /// 在服务初始化时不加载真实 Sn
    /// </summary>
    public string? MachineSn { get; set; }

    /// <summary>
    /// 机器型号
    /// </summary>
    public string? MachineModel { get; private set; }

    /// <summary>
    /// 是本品牌机器
    /// </summary>
    public bool IsVelsatecMachine { get; private set; }

    /// <summary>
    /// 是第七代机
    /// </summary>
    public bool Is7GenMachine { get; private set; }

    /// <summary>
    /// 是旗舰机
    /// </summary>
    public bool IsFlagshipDevice { get; set; }

    /// <summary>
    /// 是适配机
    /// </summary>
    public bool IsAdaptedDevice
    {
        get
        {
            lock (_adaptedDeviceLock)
            {
                return _isAdaptedDevice;
            }
        }
        private set
        {
            lock (_adaptedDeviceLock)
            {
                _isAdaptedDevice = value;
            }
        }
    }

    /// <summary>
    /// A second call finds the flag already set and neither logs nor writes again.
    /// </summary>
    private void MarkAsAdaptedDevice()
    {
        if (IsAdaptedDevice) return;
        
        Log.Message("[Device] 该设备已被标记为适配机");
        IsAdaptedDevice = true;
    }

    #region 初始化

    /// <summary>
    /// 服务初始化方法，用于加载机器信息，主要指设备型号
    /// </summary>
    private void InitializeMachineInfo()
    {
        try
        {
            // Either the debug mock or any non-Windows system marks the device adapted before the
            // model is known; later steps can add the flag but nothing here clears it.
            if (_configurationService.Debug.OpenAdaptedDeviceMock) MarkAsAdaptedDevice();

            if (!OperatingSystem.IsWindows()) MarkAsAdaptedDevice();

            // 接收外部传入的参数，出现了双启动的问题，此代码不可靠
            if (CommandLineParser.TryGetArgument("--device-type", out var machineModel))
            {
                UpdateMachineModel(machineModel);
            }
            else
            {
                // Returns as soon as the poll is queued, so the IoT check below runs without
                // waiting for the model.
                PollingMachineModel();
            }

            // 如果尚未确定为本品牌机器
            // 通过检查 iot 节点确定。
            // Only sets the flag, so a true set meanwhile by the model poll is not overwritten.
            if (!IsVelsatecMachine && _iotInfoService.CheckIsVelsatecMachine()) IsVelsatecMachine = true;
        }
        catch (Exception e)
        {
            Log.Error("[Device] 获取机器信息（是否为适配机）失败", e);
        }
    }

    /// <summary>
    /// 更新设备类型
    /// </summary>
    /// <param name="machineModel"></param>
    public void UpdateMachineModel(string machineModel)
    {
        MachineModel = machineModel;

        // A model that maps to F70u or F90u sets Is7GenMachine, IsAdaptedDevice, IsFlagshipDevice
        // and IsVelsatecMachine. Any other seventh-generation model sets all of these except the
        // flagship flag. Unknown only sets Is7GenMachine to false and leaves the other flags as
        // they were.
        var genType = Generation7Helper.GetGeneration7ProductModel(machineModel);
        Is7GenMachine = genType is not Generation7ProductModel.Unknown;
        if (Is7GenMachine)
        {
            MarkAsAdaptedDevice();
            if (genType is Generation7ProductModel.F70u or Generation7ProductModel.F90u)
                IsFlagshipDevice = true;

            IsVelsatecMachine = true;
        }

        Log.Message($"[Hardware] 一体机型号 {machineModel}, 是否七代机 {Is7GenMachine}，款式 {genType}");
    }

    /// <summary>
    /// 轮询获取设备类型
    /// </summary>
    /// <returns></returns>
    private void PollingMachineModel()
    {
        // Runs in the background; the constructor does not wait for it.
        Task.Run(async () =>
        {
            var prepareTimes = 0;
            while (true)
            {
                // 如果型号已经存在，则直接退出
                if (!string.IsNullOrWhiteSpace(MachineModel))
                {
                    Log.Message("[Device] [MachineModel] MachineModel is exist, polling stopped, MachineModel: " +
                                MachineModel);
                    return;
                }

                // Request errors are logged only when prepareTimes is 0, 4, 8 and so on, which
                // limits log output across retries.
                var outputExceptionLog = prepareTimes % 4 == 0;
                var modelName = await GetProductModelNameByUdiAsync(outputExceptionLog);
                if (modelName != null)
                {
                    UpdateMachineModel(modelName);
                    return;
                }

                // Attempts run with prepareTimes 0 through 40, making 41 requests; after the 41st
                // failure the counter reaches 41 and the loop ends without another delay.
                if (++prepareTimes > 40) break;

                // 每次重试的等待间隔逐渐延长
                await Task.Delay((int)(Math.Pow(1.1, prepareTimes) * 1000));
            }

            Log.Error("[Device] [MachineModel] PollingMachineModel Failed, reached the maximum number of retries.");
        });
    }

    /// <summary>
    /// 获取设备类型。
    /// 采用后台轮询。最多尝试 41 次。
    /// </summary>
    /// <returns></returns>
    private async Task<string?> GetProductModelNameByUdiAsync(bool outputExceptionLog)
    {
        string? resultContent;
        try
        {
            var httpResponseMessage = await _udiService.GetAsync("/v1/device/product/model", outputExceptionLog);
            // Any exception here, including a failed parse, is logged and gives null, which makes
            // the poll retry. A missing field also gives null, while any non-null string, even one
            // left empty by trimming, ends the poll.
            resultContent = httpResponseMessage.Parse()?["value"]?.GetValue<string>().TrimEnd();
        }
        catch (Exception e)
        {
            Log.Error("[Device] [MachineModel] GetProductModelNameByUdi Failed", e);
            return null;
        }

        return resultContent;
    }

    #endregion

    #region DF 互绑定

    /// <summary>
    /// 获取Df16绑定信息
    /// </summary>
    /// <returns></returns>
    public DFDeviceBindingInformation GetDFDeviceBindingInfo()
    {
        var deviceConfiguration = _configurationService.Device;
        return new DFDeviceBindingInformation
        {
            Df16Msn = deviceConfiguration.Df16Msn,
            IsCloudDf16 = deviceConfiguration.IsCloudBindingDf16,
            AssociatedIotDeviceId = deviceConfiguration.Df16AssociatedDeviceId
        };
    }

    /// <summary>
    /// 手动更新Df16绑定信息
    /// </summary>
    /// <param name="df16Msn"></param>
    /// <param name="associatedIotDeviceId"></param>
    /// <param name="isCloudDf16"></param>
    /// <param name="updateSource">绑定信息更新的来源</param>
    public void SetDFDeviceBindingInfo(string df16Msn, string associatedIotDeviceId, bool isCloudDf16,
        string updateSource)
    {
        // The old values are reported first, so the log holds the previous binding, the new
        // binding and updateSource together.
        var deviceConfiguration = _configurationService.Device;
        EsReporter.ReportFlowInfoAsync("Device",
            $"本地绑定信息即将被更新，当前绑定DF16的Msn码：{deviceConfiguration.Df16Msn}，是否是云绑定：{deviceConfiguration.IsCloudBindingDf16}");

        deviceConfiguration.Df16Msn = df16Msn;
        deviceConfiguration.IsCloudBindingDf16 = isCloudDf16;
        deviceConfiguration.Df16AssociatedDeviceId = associatedIotDeviceId;

        deviceConfiguration.Df16Msn = df16Msn;
        deviceConfiguration.IsCloudBindingDf16 = isCloudDf16;
        deviceConfiguration.Df16AssociatedDeviceId = associatedIotDeviceId;

        EsReporter.ReportFlowInfoAsync("Device",
            $"本地绑定信息被更新，更新的绑定信息为：绑定DF16的Msn码：{df16Msn}，是否是云绑定：{isCloudDf16}，更新源：{updateSource}");
    }

    #endregion

    #region 系统数据

    /// <summary>
    /// 获取 MAC 地址
    /// 非首次读取时优先使用配置项中已保存的 MAC 地址
    /// </summary>
    /// <returns></returns>
    public string? GetMacFromSystem()
    {
        var deviceConfiguration = _configurationService.Device;

        // After the first call, a non-blank saved MacId is returned without querying the system.
        if (!_isFirstReadMac && !string.IsNullOrWhiteSpace(deviceConfiguration.MacId))
        {
            Log.Message($"[Device] [MAC地址检测] 从配置项中读取到MAC地址 {deviceConfiguration.MacId}");
            return deviceConfiguration.MacId;
        }

        // Cleared before the lookup, so a failed lookup still counts as the first read. A null or
        // blank result is still written to MacId, and later calls then query the system again.
        _isFirstReadMac = false;
        // A missing or unparsable intranet address leaves ipAddress null, and that null is passed
        // on to the provider.
        IPAddress.TryParse(deviceConfiguration.IntranetIPv4Address, out var ipAddress);
        var result = _macInfoProvider.GetMacFromSystem(ipAddress);
        deviceConfiguration.MacId = result;

        return result;
    }

    /// <summary>
    /// 获取操作系统兼容的且可用的网卡适配器
    /// </summary>
    /// <returns></returns>
    public List<NetworkInterface> GetCompatibleAdapters()
    {
        return _macInfoProvider.GetCompatibleAdapters();
    }

    /// <summary>
    /// 获取配置中的IPv4内网地址
    /// </summary>
    /// <returns>IPv4 内网地址</returns>
    public string GetIntranetIPv4Address()
    {
        return _configurationService.Device.IntranetIPv4Address;
    }

    /// <summary>
    /// 获取指定网络适配器上绑定的所有IPv4地址和对应的子网掩码
    /// </summary>
    /// <param name="adapter">要查询的网络适配器</param>
    /// <returns>
    /// 一个字典，键为IPv4地址，值为对应的子网掩码
    /// </returns>
    public Dictionary<IPAddress, IPAddress> GetIPv4Address(NetworkInterface adapter)
    {
        return _macInfoProvider.GetIPv4Address(adapter);
    }

    #endregion

    /// <summary>
    /// 获取IotDeviceId
    /// </summary>
    /// <returns>Iot部件中含有的DeviceId</returns>
    public Task<string?> GetIotDeviceIdAsync()
    {
        return _iotInfoService.GetIotDeviceIdAsync();
    }

    /// <summary>
    /// 获取Iot部件中含有的信息
    /// </summary>
    /// <returns>iot相关参数</returns>
    public Task<IotServiceInfo> GetIotServiceInfoAsync(bool canUseCache)
    {
        return _iotInfoService.GetIotServiceInfoAsync(canUseCache);
    }

    /// <summary>
    /// 获取本地的媒体设备信息
    /// </summary>
    /// <returns></returns>
    public async Task<IReadOnlyList<UniversalMediaDevice>> GetLocalMediaDeviceListAsync()
    {
        var deviceList = await _mediaCaptureService.GetMediaCaptureDeviceList();
        // A null device list from the platform becomes an empty list, so callers never get null.
        return deviceList?.ToUniversalMediaDevices() ?? new List<UniversalMediaDevice>();
    }
}
