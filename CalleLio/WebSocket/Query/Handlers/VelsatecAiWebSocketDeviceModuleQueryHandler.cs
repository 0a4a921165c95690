/*
 * Answers WebSocket queries for the Device module. With no sub-path it returns one object holding
 * the webcam forwarding streams, the capture-device cameras and microphones, and the IoT binding
 * info; a sub-path returns one of these parts. Webcam streams are built only on secure
 * connections: the handler reads the DF15 and DF16 services from the environment service, keeps
 * the forwardable cameras, and asks each device's media proxy to forward them. The DF15 result is
 * preferred and gets the DF16 streams appended. Binding info is read under the IPC timeout and
 * becomes null on any failure.
 */
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Logging;
using CalleLio.Media;
using CalleLio.Platforms.Media;
using CalleLio.ServiceDiscovery;
using CalleLio.Utils;
using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Query.Handlers;

internal class VelsatecAiWebSocketDeviceModuleQueryHandler : VelsatecAiWebSocketQueryHandler
{
    #region 依赖注入

    private readonly IDeviceService _deviceService;
    private readonly IEnvironmentService _environmentService;
    private readonly IEdgeMediaProxyService _mediaProxyService;
    private readonly IPlatformImplMediaCaptureService _mediaCaptureService;

    #endregion

    /// <summary>
    /// nameof(Device) gives the string "Device", used as the module key and as the tag in log and
    /// report messages.
    /// </summary>
    public override string ModuleName => nameof(Device);

    public VelsatecAiWebSocketDeviceModuleQueryHandler(
        IDeviceService deviceService,
        IEnvironmentService environmentService,
        IEdgeMediaProxyService mediaProxyService,
        IPlatformImplMediaCaptureService mediaCaptureService)
    {
        _deviceService = deviceService;
        _environmentService = environmentService;
        _mediaProxyService = mediaProxyService;
        _mediaCaptureService = mediaCaptureService;
    }

    /// <summary>
    /// nodes holds the query path split into segments; a single segment asks for the whole module,
    /// otherwise only nodes[1] picks the part and later segments are ignored.
    /// </summary>
    public override async Task<VelsatecAiWebSocketQueryResultData> HandleAsync(string[] nodes, bool isSecure)
    {
        // 获取所有设备数据
        if (nodes.Length == 1)
        {
            return await GetAllDeviceDataAsync(isSecure);
        }

        var node = nodes[1];
        // 媒体捕获服务状态
        var availability = await _mediaCaptureService.GetServiceAvailabilityAsync();
        switch (node)
        {
            // 摄像头列表
            case "WebcamList":
                return await GetWebcamForwardingStreamQueryResultAsync(isSecure);

            // 读取摄像头列表
            case "CameraList":
                // The device list is still read and returned when the service is unavailable; a
                // null device list becomes an empty list, so the data is never null.
                return CreateResultData(availability
                                   ? VelsatecAiWebSocketErrorCodes.Success
                                   : VelsatecAiWebSocketErrorCodes.QueryDeviceListFailedMediaCaptureServiceException,
                               (await _mediaCaptureService.GetMediaCaptureDeviceList())?.CameraList
                               ?? new List<MediaCaptureCameraInfo>());

            // 麦克风列表
            case "MicrophoneList":
                return CreateResultData(availability
                                   ? VelsatecAiWebSocketErrorCodes.Success
                                   : VelsatecAiWebSocketErrorCodes.QueryDeviceListFailedMediaCaptureServiceException,
                               (await _mediaCaptureService.GetMediaCaptureDeviceList())?.MicrophoneList
                               ?? new List<MediaCaptureMicrophoneInfo>());

            // 读取IoT绑定信息
            case "BindingInfo":
                // Always reported as success, so a failed or timed-out binding read shows up as
                // null data with a Success code.
                var iotServiceInfo = await GetBindingInfoAsync();
                return SuccessfulResultData(iotServiceInfo);

            // Any sub-path not matched above, including one that differs only in letter case, gets
            // NoMatchedQueryPath.
            default:
                return CreateResultData(VelsatecAiWebSocketErrorCodes.NoMatchedQueryPath);
        }
    }

    #region 友元方法

    /// <summary>
    /// 获取所有设备数据
    /// </summary>
    private async Task<VelsatecAiWebSocketQueryResultData> GetAllDeviceDataAsync(bool isSecure)
    {
        // 网络摄像头转发流
        var mediaDeviceInfos =
            isSecure
                ? (await GetWebcamForwardingStreamResultAsync()).StreamMediaDeviceInfos
                  ?? new List<StreamMediaDeviceInfo>()
                : new List<StreamMediaDeviceInfo>();

        // 媒体捕获服务
        var mediaCaptureDeviceList = await _mediaCaptureService.GetMediaCaptureDeviceList();

        // Null lists are replaced with empty ones so every key in the combined object is always
        // present.
        var cameraList = mediaCaptureDeviceList?.CameraList ?? new List<MediaCaptureCameraInfo>();
        var microphoneList = mediaCaptureDeviceList?.MicrophoneList ?? new List<MediaCaptureMicrophoneInfo>();

        var iotServiceInfo = await GetBindingInfoAsync();

        // The combined answer is always Success, because the error codes from the webcam
        // forwarding step are dropped here, and on a non-secure connection WebcamList is simply
        // empty.
        return SuccessfulResultData(new
        {
            WebcamList = mediaDeviceInfos,
            CameraList = cameraList,
            MicrophoneList = microphoneList,
            BindingInfo = iotServiceInfo
        });
    }

    /// <summary>
    /// 读取设备摄像头列表
    /// </summary>
    private async Task<VelsatecAiWebSocketQueryResultData> GetWebcamForwardingStreamQueryResultAsync(bool isSecure)
    {
        // Plain connections are refused with SslProtocolOnly and an empty list, before any media
        // proxy is contacted.
        if (!isSecure)
        {
            return CreateResultData(VelsatecAiWebSocketErrorCodes.SslProtocolOnly,
                new List<StreamMediaDeviceInfo>());
        }

        var forwardWebcamInfo = await GetWebcamForwardingStreamResultAsync();

        // The forwarding step's own error code is passed through unchanged; only a null stream
        // list is swapped for an empty one.
        return CreateResultData(forwardWebcamInfo.ErrorInfo,
            forwardWebcamInfo.StreamMediaDeviceInfos ?? new List<StreamMediaDeviceInfo>());
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 读取设备摄像头列表
    /// </summary>
    private async Task<ForwardingWebcamStreamResult> GetWebcamForwardingStreamResultAsync()
    {
        // The result is split per device: DF15 is forwarded through the local media proxy and DF16
        // through its remote one.
        var availableServices = await _environmentService.GetAvailableServicesAsync();

        var df15MediaProxyItem = availableServices.DF15.MediaProxy;
        var df16MediaProxyItem = availableServices.DF16.MediaProxy;

        // 未获取到可用的媒体代理服务
        if (df15MediaProxyItem == null && df16MediaProxyItem == null)
        {
            // Both proxies are missing, so no forwarding can be tried at all.
            Log.Error($"[WebSocket] [{ModuleName}] 未找到可用的媒体代理服务，将返回空网络摄像头列表");
            return new ForwardingWebcamStreamResult
            {
                Success = false,
                ErrorInfo = VelsatecAiWebSocketErrorCodes.QueryNetworkCameraStreamFailedNoAvailableMediaProxyService
            };
        }

        // 获取所有可用摄像头服务
        var df15Cameras = availableServices.DF15.Cameras
                                           ?.Where(x => x.IsForwardableStreamService())
                                           .ToList();
        // Each camera list is null when its device reports no cameras, and otherwise holds only
        // the entries for which IsForwardableStreamService is true.
        var df16Cameras = availableServices.DF16.Cameras
                                           ?.Where(x => x.IsForwardableStreamService())
                                           .ToList();

        // 未获取到可用的摄像头服务
        if (df15Cameras?.Any() != true && df16Cameras?.Any() != true)
        {
            // 上报错误报文
            EsReporter.ReportExceptionAsync([nameof(WebSocket), ModuleName], "未找到可用的摄像头设备，将返回空网络摄像头列表");
            // Reached only when neither device has a single forwardable camera, even if a proxy
            // exists.
            return new ForwardingWebcamStreamResult
            {
                Success = false,
                ErrorInfo = VelsatecAiWebSocketErrorCodes.QueryNetworkCameraStreamFailedNoAvailableNetworkCamera
            };
        }

        // DF16 forwarding runs first and only when DF16 has both cameras and its own proxy; one
        // device's cameras never go to the other device's proxy.
        ForwardingWebcamStreamResult? df16StreamResult = null;

        // 远程媒体代理服务主动转发
        if (df16Cameras != null && df16MediaProxyItem != null)
        {
            df16StreamResult = await _mediaProxyService.ForwardingWebcamStreams(df16MediaProxyItem, df16Cameras);
            if (df16StreamResult.Success)
            {
                EsReporter.ReportFlowInfoAsync(nameof(WebSocket),
                    $"[{ModuleName}] 使用DF16设备上的流媒体转发服务创建转发流成功",
                    df16StreamResult);
            }
            else
            {
                EsReporter.ReportExceptionAsync([nameof(WebSocket), ModuleName],
                    "使用DF16设备上的流媒体转发服务创建转发流失败", df16StreamResult);
            }
        }

        // 本地媒体代理服务转发
        ForwardingWebcamStreamResult? df15StreamResult = null;
        // Same rule for DF15: its cameras are forwarded only through DF15's own proxy.
        if (df15Cameras != null && df15MediaProxyItem != null)
        {
            df15StreamResult = await _mediaProxyService.ForwardingWebcamStreams(df15MediaProxyItem, df15Cameras);
            if (df15StreamResult.Success)
            {
                EsReporter.ReportFlowInfoAsync(nameof(WebSocket),
                    $"[{ModuleName}] 使用DF15设备上的流媒体转发服务创建转发流成功",
                    df15StreamResult);
            }
            else
            {
                EsReporter.ReportExceptionAsync([nameof(WebSocket), ModuleName],
                    "使用DF15设备上的流媒体转发服务创建转发流失败", df15StreamResult);
            }
        }

        // If DF15 was skipped or failed, the DF16 result is returned whatever its Success value;
        // for example, DF15 failing while DF16 succeeds yields only the DF16 streams.
        if (df15StreamResult?.Success != true)
        {
            if (df16StreamResult != null)
            {
                return df16StreamResult;
            }
            // 未获取受转发摄像头列表
            EsReporter.ReportExceptionAsync([nameof(WebSocket), ModuleName],
                "未找到相匹配的摄像头与媒体代理服务，将返回空网络摄像头列表");
            return new ForwardingWebcamStreamResult
            {
                Success = false,
                ErrorInfo = VelsatecAiWebSocketErrorCodes.QueryNetworkCameraStreamFailedRequestMediaProxyServiceException
            };
        }

        // Here DF15 succeeded, so any DF16 streams are appended after the DF15 ones in the same
        // list, whether or not the DF16 call reported success.
        if (df16StreamResult?.StreamMediaDeviceInfos != null)
        {
            df15StreamResult.StreamMediaDeviceInfos?.AddRange(df16StreamResult.StreamMediaDeviceInfos);
        }

        // The returned Success and ErrorInfo come from the DF15 result alone.
        return df15StreamResult;
    }

    /// <summary>
    /// 读取设备绑定信息
    /// </summary>
    private async Task<IotServiceInfo?> GetBindingInfoAsync()
    {
        try
        {
            var task = _deviceService.GetIotServiceInfoAsync(false);
            // WaitAsync throws TimeoutException once IpcTimeOut passes without stopping the
            // underlying call; the catch below turns that and any other error into a null result.
            return await task.WaitAsync(DateTimeHelper.IpcTimeOut);
        }
        catch (Exception ex)
        {
            Log.Error($"[WebSocket] [{ModuleName}] 获取绑定信息失败", ex);
            return null;
        }
    }

    #endregion
}
