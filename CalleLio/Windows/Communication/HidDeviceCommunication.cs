using System.Diagnostics;
using HidLibrary;
using CalleLio.Logging;

namespace CalleLio.Windows.Communication;

internal class HidDeviceCommunication
{
    private HidDevice? _hidDevice;
    
    public event EventHandler<HidReport>? DataReport;

    /// <summary>
    /// Each report schedules the next blocking read on the thread pool, which gives a continuous
    /// read loop on the given device. Subscribers also receive the NotConnected report, and that
    /// report ends the loop.
    /// </summary>
    private void OnReport(HidDevice device, HidReport report)
    {
        try
        {
            DataReport?.Invoke(device, report);
            if (report.ReadStatus == HidDeviceData.ReadStatus.NotConnected)
            {
                return;
            }

            Task.Run(() =>
            {
                // Once the device has been released or replaced, the loop stops.
                var reportResp = _hidDevice == device ? device.ReadReport() : null;
                if (reportResp != null)
                {
                    OnReport(device, reportResp);
                }
            });
        }
        catch (Exception e)
        {
            Log.Error("[Hid] Occur exception in Hid device report.", e);
        }
    }

    /// <summary>
    /// Compiled out of non-DEBUG builds. The loop retries the write until it succeeds.
    /// </summary>
    [Conditional("DEBUG")]
    private static void LogD(string text)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "NorvavanCameraLogs");
        var processStartTime = Process.GetCurrentProcess().StartTime.ToString("hh.mm.ss");
        var path = Path.Combine(folder, $"{processStartTime}.log");

        var logText = $"[{DateTime.Now:hh:mm:ss}] {text}";
        logText += "\r\n";

        while (true)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                File.AppendAllText(path, logText);
            }
            catch (Exception e)
            {
                Log.Error($"[Hid] WriteCmdToHardware Exception", e);
                continue;
            }

            break;
        }
    }

    // 向设备发送指定指令
    public async Task WriteCmdToHardware(byte[] cmd)
    {
        // A local copy, so a concurrent release cannot null the device between the check and the
        // write.
        var device = _hidDevice;
        if (device == null)
        {
            Log.Error("[Hid] WriteCmdToHardware hidDevice is null");
            return;
        }

        try
        {
            var succeed = await device.WriteAsync(cmd);

            if (!succeed)
            {
                Log.Message($"[Hid] WriteCmdToHardware Failed! data: {(cmd == null ? string.Empty : BitConverter.ToString(cmd))}");
            }
        }
        catch (Exception e)
        {
            Log.Error($"[Hid] WriteCmdToHardware Exception", e);
        }
    }

    /// <summary>
    /// 根据 vid pid 注册 HID 设备
    /// </summary>
    public Task<bool> RegisterHidDeviceAsync(int vid, int pid)
    {
        return Task.Run(() =>
        {
            var registered = false;

            try
            {
                var devices = HidDevices.Enumerate()
                    .Where(x => x.Attributes.VendorId == vid && x.Attributes.ProductId == pid).ToList();

                // 查找指定的 pid vid 的相同子设备地址中，包含 &col01 的 USB 设备
                var hidDevice = devices.FirstOrDefault(x => x.DevicePath.ToLowerInvariant().Contains("&col01"))
                                ?? devices.FirstOrDefault();

                if (hidDevice != null)
                {
                    // Assigned before the first read, because OnReport reads from the field.
                    _hidDevice = hidDevice;
                    hidDevice.OpenDevice();
                    var report = hidDevice.ReadReport();

                    Log.Message("[Hid] Register HID Device succeed......" + hidDevice.DevicePath);
                    OnReport(hidDevice, report);
                    registered = true;
                }
                else
                {
                    Log.Error($"[Hid] HID Device not found. {pid} {vid}");
                }
            }
            catch (Exception e)
            {
                Log.Error("[Hid] Register HID Device Error: ", e);
            }

            return registered;
        });
    }

    public void ReleaseHidDevice(int vid, int pid)
    {
        var device = _hidDevice;
        // Disposed off the calling thread. The field is cleared at once, so pending reads find
        // it no longer holds their device and stop.
        Task.Run(() =>
        {
            device?.Dispose();
        });

        _hidDevice = null;
    }
}
