/*
 * Declares the HTTP client contract for the local media capture service, whose host can be swapped
 * at runtime, and the public platform contract built on it. The platform implementation checks
 * availability, obtains the client and calls it for device lists, stream creation and camera
 * firmware parameters.
 */
using CalleLio.HttpService;
using CalleLio.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace CalleLio.Platforms.Media;

internal interface IMediaCaptureHttpService
{
    Uri HostUri { get; }

    /// <summary>
    /// Callers use this to move an existing client to a new address instead of creating another
    /// client.
    /// </summary>
    void UpdateHost(Uri host);

    Task<MediaCaptureDeviceList> GetMediaCaptureDeviceList();

    Task<CreateStreamResult> CreateStreamAsync(CreateCameraStreamParam cameraParam, CreateMicrophoneStreamParam microphoneParam);

    Task<CreateStreamResult> CreateScreenStreamAsync(CreateScreenStreamParam screenStreamParam);

    Task<string> GetCameraFirmwareParamAsync();
}

public interface IPlatformImplMediaCaptureService
{
    Task<bool> GetServiceAvailabilityAsync();

    Task<MediaCaptureDeviceList> GetMediaCaptureDeviceList();

    Task<string> GetCameraFirmwareParamAsync();

    Task<CreateStreamResult> CreateStreamAsync(CreateCameraStreamParam cameraParam, CreateMicrophoneStreamParam microphoneParam);

    Task<CreateStreamResult> CreateScreenStreamAsync(CreateScreenStreamParam screenStreamParam);

    /// <summary>
    /// Returns void, so callers get neither a result nor a way to await the report.
    /// </summary>
    void ReportMediaCaptureDeviceInfoAsync(List<MediaCaptureMicrophoneInfo> microphones, List<MediaCaptureCameraInfo> cameras);
}
