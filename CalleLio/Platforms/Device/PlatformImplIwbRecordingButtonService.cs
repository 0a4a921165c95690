/*
 * Sends recording begin and end states through an MQTT connector that exists only on Windows and
 * only when the device service reports a device that is not adapted. In every other case both
 * notifications log the OS version and the adapted flag and return false without sending anything.
 */
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Windows.Communication;
using System;
using System.Threading.Tasks;

namespace CalleLio.Platforms.Device;

internal class PlatformImplIwbRecordingButtonService : IPlatformImplIwbRecordingButtonService
{
    private readonly bool _isAdaptedDevice;

    private readonly MqttConnector _connector;

    public PlatformImplIwbRecordingButtonService(IDeviceService deviceService)
    {
        // Read once at construction; an adapted device returns before any connector is created.
        _isAdaptedDevice = deviceService.IsAdaptedDevice;
        if (_isAdaptedDevice)
        {
            return;
        }
        if (OperatingSystem.IsWindows())
        {
            // Built with one fixed client name string; this connector receives both notifications
            // and is released by Dispose.
            _connector = new MqttConnector("FenvaRix");
        }
    }

    public async Task<bool> NotifyRecordBeginStateAsync()
    {
        if (_connector == null)
        {
            Log.Message($"[Mqtt] Mqtt链接服务未初始化，忽略执行录制中状态通知。当前系统类型：{System.Environment.OSVersion}，是否是适配机型：{_isAdaptedDevice}");
            return false;
        }
        return await _connector.NotifyRecordBeginStateAsync();
    }

    public async Task<bool> NotifyRecordEndStateAsync()
    {
        if (_connector == null)
        {
            Log.Message($"[Mqtt] Mqtt链接服务未初始化，忽略执行录制空闲通知。当前系统类型：{System.Environment.OSVersion}，是否是适配机型：{_isAdaptedDevice}");
            return false;
        }
        return await _connector.NotifyRecordEndStateAsync();
    }

    public void Dispose()
    {
        // Safe to call when no connector was created, since it is null on adapted devices and
        // non-Windows systems.
        _connector?.Dispose();
    }
}
