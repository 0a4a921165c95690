/*
 * Applies startup arguments to a device service. A computing-module argument sets the flagship
 * flag, and a device-type argument updates the machine model and logs it. The last model is kept
 * in a static field shared by every caller.
 */
using FenvaRix.Initial;
using FenvaRix.Workers;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Utils;

namespace FenvaRix.Services;

public static class DeviceServiceExtension
{
    /// <summary>
    /// 上一次记录的机型
    /// 不用记录机器编码，机器编码不会变
    /// </summary>
    private static string? _lastMachineModel;

    /// <summary>
    /// 根据启动命令行更新
    /// </summary>
    public static void UpdateDeviceInfoFromCommandLines(this IDeviceService deviceService, string[] commandLines)
    {
        if (CommandLineParser.TryGetArgument(commandLines, StartupManager.ComputingModule))
        {
            // 当有此启动参数时视为旗舰机型
            deviceService.IsFlagshipDevice = true;
        }

        if (CommandLineParser.TryGetArgument(commandLines, StartupManager.DeviceType, out string? machineModel))
        {
            // A repeated model returns here before updating or logging again. The flagship flag
            // above has already been applied by this point.
            if (_lastMachineModel == machineModel)
                return;
            _lastMachineModel = machineModel;

            deviceService.UpdateMachineModel(machineModel);

            string machineModelForLog = string.IsNullOrWhiteSpace(machineModel) ? "未知" : machineModel;
            Log.Message($"[Device] 设备型号：{machineModelForLog}，是否为适配机型：{deviceService.IsAdaptedDevice}");
        }
    }
}
