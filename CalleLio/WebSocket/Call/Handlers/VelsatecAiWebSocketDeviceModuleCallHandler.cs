/*
 * Handles the "Device" module's single action, CaptureLocalDevice. It asks the platform media
 * capture service to create a stream from the requested camera and microphone settings and returns
 * the created stream's result. The steps run in this order: deserialize the parameters, require a
 * secure connection, then require captureParams. An exception from stream creation and a null
 * result both map to CaptureLocalDeviceFailedCreateStreamFailed, but only the exception adds a
 * message.
 */
using CalleLio.Garvifen;
using CalleLio.Ipc;
using CalleLio.Platforms.Media;
using CalleLio.WebSocket.Models;
using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Call.Handlers;

internal class VelsatecAiWebSocketDeviceModuleCallHandler : VelsatecAiWebSocketCallHandler
{
    public override string ModuleName => "Device";

    private readonly IPlatformImplMediaCaptureService _mediaCaptureService;

    public VelsatecAiWebSocketDeviceModuleCallHandler(IPlatformImplMediaCaptureService mediaCaptureService)
    {
        _mediaCaptureService = mediaCaptureService;
    }

    public override async Task<VelsatecAiWebSocketCallResponseData> HandleAsync(VelsatecAiWebSocketCallParam callParam)
    {
        // Any action other than the exact string "CaptureLocalDevice" returns NoMatchedAction.
        return callParam.Action switch
        {
            "CaptureLocalDevice" => await CaptureLocalDevice(callParam),
            _ => CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.NoMatchedAction),
        };
    }

    private Task<VelsatecAiWebSocketCallResponseData> CaptureLocalDevice(VelsatecAiWebSocketCallParam callParam)
    {
        return CallbackInvokeAsync<VelsatecAiWebSocketCaptureLocalDeviceData>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }
            // Only captureParams as a whole is checked. Camera and Microphone may each be null and
            // are passed on as they are. EnableSSL is deserialized but never read by this handler.
            var captureParams = actionParams.CaptureParams;
            if (captureParams == null)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CaptureLocalDeviceFailedParameterError);
            }

            CreateStreamResult? result;
            try
            {
                // Awaited without a timeout, so the response waits for as long as stream creation
                // takes.
                result = await _mediaCaptureService.CreateStreamAsync(captureParams.Camera, captureParams.Microphone);
            }
            catch (Exception ex)
            {
                // The try wraps only this call, so an exception here gets its own error code
                // instead of the base class's UnknownException.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CaptureLocalDeviceFailedCreateStreamFailed)
                    .AttachMessage(ex.Message);
            }
            if (result == null)
            {
                // A null result from the capture service, like an exception it throws, is reported
                // as a failure to create the stream.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CaptureLocalDeviceFailedCreateStreamFailed);
            }

            // On success, the CreateStreamResult itself is returned as the Data of a Success
            // response.
            return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.Success, result);
        });
    }

    /// <summary>
    /// 操作参数
    /// </summary>
    [IpcDataContract]
    public class VelsatecAiWebSocketCaptureLocalDeviceData : VelsatecAiWebSocketCallActionParamData
    {
        /// <summary>
        /// 采集参数
        /// </summary>
        [JsonPropertyName("captureParams")]
        public CaptureLocalDeviceParams? CaptureParams { get; set; }
    }

    /// <summary>
    /// 采集参数
    /// </summary>
    public class CaptureLocalDeviceParams
    {
        /// <summary>
        /// 摄像头
        /// </summary>
        [JsonPropertyName("camera")]
        public CreateCameraStreamParam? Camera { get; set; }

        /// <summary>
        /// 麦克风
        /// </summary>
        [JsonPropertyName("microphone")]
        public CreateMicrophoneStreamParam? Microphone { get; set; }

        /// <summary>
        /// 启用 SSL 加密传输通道
        /// </summary>
        [JsonPropertyName("enableSSL")]
        public bool EnableSSL { get; set; } = true;
    }
}
