/*
 * Relays microphone capture buffers from a per-OS provider to subscribers of DataReceived. The
 * constructor picks the WASAPI-based Windows provider or the Linux provider, and on any other OS
 * logs an error and leaves the service inert, so Start, Stop and Dispose do nothing. Each provider
 * event is re-raised with the service as sender. Dispose unhooks the handler before disposing the
 * provider so no event reaches this service afterwards.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using CalleLio.Logging;
using System;

namespace CalleLio.Platforms.Device;

internal class PlatformImplMicrophonePeakService : IPlatformImplMicrophonePeakService
{
    private readonly IPlatformImplMicrophonePeakProvider _platformImplProvider;

    public event EventHandler<MicrophoneDataReceivedEventArgs> DataReceived;

    public PlatformImplMicrophonePeakService()
    {
        if (OperatingSystem.IsWindows())
        {
            _platformImplProvider = new WindowsImplMicrophonePeakProvider();
        }
        else if (OperatingSystem.IsLinux())
        {
            _platformImplProvider = new LinuxPlatformImplMicrophonePeakProvider();
        }
        else
        {
            Log.Error("[Device] [MicrophonePeak] 未知的操作系统类型，无法初始化麦克风峰值捕获服务。");
        }
        if (_platformImplProvider == null)
        {
            return;
        }
        // Subscribed only when a provider exists; Dispose removes exactly this handler.
        _platformImplProvider.DataReceived += OnDataReceived;
    }

    private void OnDataReceived(object sender, MicrophoneDataReceivedEventArgs e)
    {
        // Re-raised with this service as sender, passing the same event args object through.
        DataReceived?.Invoke(this, e);
    }

    public void Start(string deviceId)
    {
        _platformImplProvider?.Start(deviceId);
    }

    public void Stop()
    {
        _platformImplProvider?.Stop();
    }

    public void Dispose()
    {
        if (_platformImplProvider != null)
        {
            _platformImplProvider.DataReceived -= OnDataReceived;
            _platformImplProvider.Dispose();
        }
    }
}

/// <summary>
/// Only the first BytesRecorded bytes of Data hold captured audio; the array can be longer.
/// </summary>
public class MicrophoneDataReceivedEventArgs : EventArgs
{
    public required int BytesRecorded { get; init; }
    public required byte[] Data { get; init; }
}

internal class WindowsImplMicrophonePeakProvider : IPlatformImplMicrophonePeakProvider
{
    private WasapiCapture _wasapiCapture;

    public event EventHandler<MicrophoneDataReceivedEventArgs> DataReceived;

    public void Start(string deviceId)
    {
        try
        {
            // The enumerator is disposed when Start returns, while the chosen device stays in use
            // by the capture.
            using var enumerator = new MMDeviceEnumerator();
            MMDevice device = null;
            // A null deviceId selects the default capture endpoint for the console role; otherwise
            // the endpoint is looked up by its id.
            if (deviceId == null)
            {
                device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
            }
            else
            {
                device = enumerator.GetDevice(deviceId);
            }
            if (device == null)
            {
                Log.Error("[Device] [MicrophonePeak] 启动麦克风峰值捕获出现异常，没有找到设备.");
                return;
            }
            // The field is overwritten by each successful Start; the handler is attached before
            // recording starts so the first buffer is not missed.
            _wasapiCapture = new WasapiCapture(device);
            _wasapiCapture.DataAvailable += OnDataAvailable;
            _wasapiCapture.StartRecording();
        }
        catch (Exception e) { Log.Error("[Device] [MicrophonePeak] 启动麦克风峰值捕获出现异常", e); }
    }

    private void OnDataAvailable(object sender, WaveInEventArgs e)
    {
        // The capture buffer is passed by reference together with the recorded byte count.
        DataReceived?.Invoke(this, new MicrophoneDataReceivedEventArgs { BytesRecorded = e.BytesRecorded, Data = e.Buffer });
    }

    public void Stop()
    {
        // Stop, dispose and clear the field, so a second Stop does nothing and Start can create a
        // fresh capture.
        _wasapiCapture?.StopRecording();
        _wasapiCapture?.Dispose();
        _wasapiCapture = null;
    }

    public void Dispose()
    {
        _wasapiCapture?.Dispose();
    }
}

internal class LinuxPlatformImplMicrophonePeakProvider : IPlatformImplMicrophonePeakProvider
{
    public event EventHandler<MicrophoneDataReceivedEventArgs> DataReceived;

    public void Start(string deviceId)
    {
    }

    public void Stop()
    {
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// Shared contract for the per-OS providers that the service chooses between at construction.
/// </summary>
internal interface IPlatformImplMicrophonePeakProvider : IDisposable
{
    event EventHandler<MicrophoneDataReceivedEventArgs> DataReceived;

    void Start(string deviceId);

    void Stop();
}
