/*
 * Talks over HTTP to a local media capture service to list capture devices, read camera firmware
 * parameters and create camera-and-microphone or screen streams. The constructor picks a Windows
 * or a non-Windows client by operating system. Each request class picks its endpoint path with the
 * same check, so client and path stay paired. Every public call builds a request, sends it through
 * the one shared client, logs or reports the outcome, and returns the response data only when the
 * response reports success, otherwise null.
 */
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.HttpService;
using CalleLio.Linux.OpenService;
using CalleLio.Logging;

namespace CalleLio.Platforms.Media;

public class PlatformImplMediaCaptureHttpService : IMediaCaptureHttpService
{
    /// <summary>
    /// Read by both stream-creation methods: when true they send enableSSL as false, otherwise the
    /// request keeps its default of true.
    /// </summary>
    private readonly bool _isRtspsDisabled;
    private readonly HttpServiceBase _httpService;

    public PlatformImplMediaCaptureHttpService(WebServiceConfiguration webServiceConfiguration, bool isRtspsDisabled)
    {
        _isRtspsDisabled = isRtspsDisabled;
        // Any operating system other than Windows gets the Linux client, and the request classes
        // below make the same two-way split on their paths.
        _httpService = OperatingSystem.IsWindows()
            ? new WindowsMediaCaptureHttpService(webServiceConfiguration)
            : new LinuxMediaCaptureHttpService(webServiceConfiguration);
    }

    public Uri? HostUri => _httpService.HostUri;

    /// <summary>
    /// Changes the host on the shared client, so every later request from any method here goes to
    /// the new host.
    /// </summary>
    public void UpdateHost(Uri? host)
    {
        _httpService.UpdateHost(host);
    }


    public async Task<MediaCaptureDeviceList?> GetMediaCaptureDeviceList()
    {
        var request = new GetMediaCaptureDeviceListRequest();
        var response = await _httpService.SendAsync(request, HttpCompletionOption.ResponseContentRead);
        // Both a success flag and non-null data are needed here. A success with null data falls to
        // the error branch, is reported, and the method then returns that null data.
        if (response is { Success: true, Data: not null })
        {
            Log.Message("[MediaCapture] 获取到媒体设备列表信息成功。", response.Data);
        }
        else
        {
            // IsSuccessStatusCode tells the two failures apart. A good HTTP status with a failed
            // result means the service rejected the call. A bad status means talking to the
            // service itself failed.
            var errMsg = response.IsSuccessStatusCode
                ? $"获取媒体设备列表失败 ({ErrorCodes.GetCaptureDeviceListFailed})。{response.GetErrorInfo()})"
                : $"与媒体采集服务通信失败，无法获取到设备列表信息 ({ErrorCodes.MediaCaptureServiceException})-{response.GetErrorInfo()}。";
            EsReporter.ReportExceptionAsync(["WebService", "MediaCapture", "DeviceList"], errMsg,
                response.Error);
        }

        // A failed response yields null even when it carries data, so callers see only null or
        // successful data.
        return response.Success
            ? response.Data
            : null;
    }

    public async Task<CreateStreamResult?> CreateStreamAsync(CreateCameraStreamParam cameraParam,
        CreateMicrophoneStreamParam microphoneParam)
    {
        var request = new CreateMediaCaptureStreamRequest
        {
            Camera = cameraParam,
            Microphone = microphoneParam,
        };
        
        // EnableSSL is cleared before the request is reported and sent, so the logged request
        // shows the value the service actually receives.
        if (_isRtspsDisabled)
        {
            EsReporter.ReportFlowInfoAsync("MediaCapture", "检测到用户在配置中关闭了RTSPS");
            request.EnableSSL = false;
        }
        
        EsReporter.ReportCriticalFlowInfoAsync("MediaCapture", "发起创建RTSP流的请求", request);
        var response = await _httpService.SendAsync(request, HttpCompletionOption.ResponseContentRead);
        if (response is { Success: true, Data: not null })
        {
            EsReporter.ReportCriticalFlowInfoAsync("MediaCapture", "创建RTSP流成功", response.Data);
        }
        else
        {
            // The data logged here may be null; the exception report that follows carries the
            // response error.
            EsReporter.ReportCriticalFlowInfoAsync("MediaCapture", "创建RTSP流失败", response.Data);
            EsReporter.ReportExceptionAsync(["WebService", "MediaCapture", "CreateStream"], 
                response.IsSuccessStatusCode
                    ? $"创建RTSP流失败，媒体服务返回了错误 {response.Message}"
                    : $"创建RTSP流失败，由于与媒体采集服务通信失败，导致无法创建RTSP流 {response.Message}", response.Error);
        }
        
        return response.Success ? response.Data : null;
    }

    public async Task<CreateStreamResult?> CreateScreenStreamAsync(CreateScreenStreamParam screenStreamParam)
    {
        var request = new CreateScreenStreamRequest
        {
            Screen = screenStreamParam,
        };
        
        // Same SSL rule as CreateStreamAsync, applied before reporting and sending.
        if (_isRtspsDisabled)
        {
            EsReporter.ReportFlowInfoAsync("MediaCapture", "检测到用户在配置中关闭了RTSPS");
            request.EnableSSL = false;
        }
        
        EsReporter.ReportCriticalFlowInfoAsync("MediaCapture", "发起创建屏幕流的请求", request);
        var response = await _httpService.SendAsync(request, HttpCompletionOption.ResponseContentRead);
        if (response is { Success: true, Data: not null })
        {
            EsReporter.ReportCriticalFlowInfoAsync("MediaCapture", "创建屏幕流成功", response.Data);
        }
        else
        {
            EsReporter.ReportCriticalFlowInfoAsync("MediaCapture", "创建屏幕流失败", response.Data);
            EsReporter.ReportExceptionAsync(["WebService", "MediaCapture", "CreateScreenStream"], 
                response.IsSuccessStatusCode
                    ? $"创建屏幕流失败，媒体服务返回了错误 {response.Message}"
                    : $"创建屏幕流失败，由于与媒体采集服务通信失败，导致无法创建屏幕流 {response.Message}", response.Error);
        }
        
        return response.Success ? response.Data : null;
    }

    public async Task<string?> GetCameraFirmwareParamAsync()
    {
        var request = new GetCameraFirmwareParamRequest();
        var response = await _httpService.SendAsync(request, HttpCompletionOption.ResponseContentRead);
        if (response is { Success: true, Data: not null })
        {
            Log.Message("[MediaCapture] 获取到媒体设备固件参数信息成功。", response.Data);
        }
        else
        {
            // The message is chosen by HTTP status as in GetMediaCaptureDeviceList, and the report
            // is filed under the firmware tag.
            var errMsg = response.IsSuccessStatusCode
                ? $"获取媒体设备固件参数失败 ({ErrorCodes.GetCaptureDeviceListFailed})。{response.GetErrorInfo()})"
                : $"与媒体采集服务通信失败，无法获取到设备固件参数信息 ({ErrorCodes.MediaCaptureServiceException})-{response.GetErrorInfo()}。";
            EsReporter.ReportExceptionAsync(["WebService", "MediaCapture", "FirmwareParam"], errMsg,
                response.Error);
        }

        return response.Success
            ? response.Data
            : null;
    }
}

/// <summary>
/// Both client classes only pass the configuration to their base: the Windows one to a base with
/// two-way authentication, the Linux one to the open service client.
/// </summary>
internal sealed class WindowsMediaCaptureHttpService(WebServiceConfiguration webServiceConfiguration)
    : HttpServiceWithTwoWayAuthentication(webServiceConfiguration);

internal sealed class LinuxMediaCaptureHttpService(WebServiceConfiguration configuration) : LinuxImplOpenServiceHttpService(configuration);

public class MediaCaptureDeviceList
{
    [JsonPropertyName("cameraList")]
    public List<MediaCaptureCameraInfo> CameraList { get; set; }

    [JsonPropertyName("microphoneList")]
    public List<MediaCaptureMicrophoneInfo> MicrophoneList { get; set; }

    [JsonPropertyName("speakerList")]
    public List<MediaCaptureSpeakerInfo> SpeakerList { get; set; }
    
    [JsonPropertyName("screenList")]
    public List<MediaCaptureScreenInfo> ScreenList { get; set; }
}

public class CreateMicrophoneStreamParam
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
}

/// <summary>
/// Each request type sets its path and HTTP method in its constructor, and the path choice must
/// stay in step with the client choice made in the service constructor.
/// </summary>
internal class GetMediaCaptureDeviceListRequest : HttpJsonRequest<GetMediaCaptureDeviceListResponse>
{
    public GetMediaCaptureDeviceListRequest() : base(OperatingSystem.IsWindows()
        ? "/api/v1/deviceList"
        : "/capture/v1/devices")
    {
        Method = HttpMethod.Get;
    }
}
internal class GetCameraFirmwareParamRequest : HttpJsonRequest<GetCameraFirmwareParamResponse>
{
    public GetCameraFirmwareParamRequest() : base(OperatingSystem.IsWindows()
        ? "/api/v1/cam/firmware/param"
        : "/capture/v1/cam/firmware/param")
    {
        Method = HttpMethod.Get;
    }
}

internal class CreateMediaCaptureStreamRequest : HttpJsonRequest<CreateMediaCaptureStreamResponse>
{
    public CreateMediaCaptureStreamRequest() : base(OperatingSystem.IsWindows()
        ? "/api/v1/rtsp/createStream"
        : "/capture/v1/camera_and_mic")
    {
        Method = HttpMethod.Post;
    }

    /// <summary>
    /// Serialized as enableSSL and true by default, so secure streams are requested unless a caller
    /// clears it.
    /// </summary>
    [JsonPropertyName("enableSSL")]
    public bool EnableSSL { get; set; } = true;

    [JsonPropertyName("camera")]
    public CreateCameraStreamParam? Camera { get; set; }

    [JsonPropertyName("microphone")]
    public CreateMicrophoneStreamParam? Microphone { get; set; }
}

internal class CreateScreenStreamRequest : HttpJsonRequest<CreateMediaCaptureStreamResponse>
{
    public CreateScreenStreamRequest() : base(OperatingSystem.IsWindows()
        ? "/api/v1/rtsp/create/screen"
        : "/capture/v1/screen")
    {
        Method = HttpMethod.Post;
    }

    [JsonPropertyName("enableSSL")]
    public bool EnableSSL { get; set; } = true;

    [JsonPropertyName("screen")]
    public CreateScreenStreamParam? Screen { get; set; }
}

/// <summary>
/// Each response type adds only a typed data payload on top of MediaCaptureResponseBase.
/// </summary>
internal class GetMediaCaptureDeviceListResponse : MediaCaptureResponseBase
{
    [JsonPropertyName("data")]
    public MediaCaptureDeviceList? Data { get; set; }
}

internal class GetCameraFirmwareParamResponse : MediaCaptureResponseBase
{
    [JsonPropertyName("data")]
    public string? Data { get; set; }
}

internal class CreateMediaCaptureStreamResponse : MediaCaptureResponseBase
{
    [JsonPropertyName("data")]
    public CreateStreamResult? Data { get; set; }
}

public class MediaCaptureScreenInfo : MediaCaptureInfoBase
{
}
