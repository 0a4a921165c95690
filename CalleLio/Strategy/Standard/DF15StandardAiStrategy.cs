/*
 * DF15 standard strategy, supplying the ASR microphone stream and the remote camera health check
 * for the shared DF standard flow. The microphone is picked from the capture device list, first by
 * the configured ID and then by the supported ASR HID ID. A stream is created for it and exposed
 * as an RTSP URL built from the device's intranet IPv4 address. The health check compares the
 * cameras recorded in the strategy config against the endpoints that service discovery currently
 * sees.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Classroom.Models;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.Garvifen.Models;
using CalleLio.Logging;
using CalleLio.Platforms.Media;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy.Standard;

/// <summary>
/// DF15标准课堂算法策略类。
/// </summary>
/// <remarks>
/// 该类继承自DFStandardAiStrategy，用于处理DF15标准课堂算法的初始化和操作。
/// </remarks>
internal class DF15StandardAiStrategy(IServiceProvider serviceProvider) : DFStandardAiStrategy(serviceProvider)
{
    /// <summary>
    /// 获取课堂算法策略的类型
    /// </summary>
    public override AiStrategyType StrategyType => AiStrategyType.DF15;

    /// <summary>
    /// 获取ASR麦克风的音频流信息。
    /// <para>
    /// - 获取音频设备信息，并验证ASR音频输入设备是否可用。
    /// - 创建音频流并返回相关信息。
    /// </para>
    /// </summary>
    protected override async Task<FlowExecutionResult<MicAudioStreamConfig>> GetMicAudioStream(
        IDeviceService deviceService,
        IPlatformImplMediaCaptureService mediaCaptureService,
        MediaCaptureDeviceList captureDeviceList)
    {
        // Stays null when there is no microphone list or neither ID matches; that path ends in the
        // success-without-content result at the bottom.
        MediaCaptureMicrophoneInfo? asrMicrophoneInfo = null;

        var microphoneInfos = captureDeviceList?.MicrophoneList;

        // 优先使用自定义的ID
        var asrMicrophoneId =
            ServiceProvider.GetRequiredService<IConfigurationService>().Device.AsrMicrophoneId;
        // A configured ID that matches no microphone is not an error; the lookup falls through to
        // the default ID.
        if (!string.IsNullOrWhiteSpace(asrMicrophoneId))
        {
            asrMicrophoneInfo = microphoneInfos?.FirstOrDefault(x => x.Id == asrMicrophoneId);
        }

        // 回退到默认的ID
        asrMicrophoneInfo ??= microphoneInfos?.FirstOrDefault(x => x.Id == SupportDevices.AsrHidId);

        // DF1.5方案：ASR音频输入设备是否不存在？不存在直接跳过
        if (asrMicrophoneInfo != null)
        {
            // 尝试创建流
            var result = await mediaCaptureService.CreateStreamAsync(null, new CreateMicrophoneStreamParam
            {
                Id = asrMicrophoneInfo.Id
            });

            // A null result means stream creation failed, which is reported as
            // CreateStreamFailed.
            if (result != null)
            {
                // Built from the stream's SSL flag, credentials, port and path plus this device's
                // intranet address.
                var rtspUrl = JointRtspUrl(deviceService, result);

                // The success check only requires a non-blank URL; the address is not contacted
                // here.
                var success = !string.IsNullOrWhiteSpace(rtspUrl);

                if (success)
                {
                    // Recorded only on success, so a failed address lookup leaves no local
                    // microphone entry while still returning a result.
                    RecordLocalMicrophoneInfo(asrMicrophoneInfo, new StreamMediaDeviceStreamInfo
                    {
                        IsForwarded = false,
                        ChannelIndex = 2,
                        ChannelName = "算法流",
                        StreamProtocol = "rtsp",
                        StreamAddress = rtspUrl
                    });
                }

                // An empty address still returns Content, but Success is false and ErrorCode is
                // GetIpAddressFailed.
                return new FlowExecutionResult<MicAudioStreamConfig>
                {
                    Success = success,
                    ErrorCode = success ? ErrorCodes.Success : ErrorCodes.GetIpAddressFailed,
                    Content = new MicAudioStreamConfig
                    {
                        StreamProtocol = "rtsp",
                        StreamAddress = rtspUrl
                    }
                };
            }

            // Reached only when an ASR microphone exists but the media service returned no stream.
            EsReporter.ReportExceptionAsync(["Strategy", "MediaCapture", "ASRStream"], "从媒体服务中创建ASR音频流失败");

            return new FlowExecutionResult<MicAudioStreamConfig>
            {
                Success = false,
                Message = "从媒体服务中创建ASR音频流失败",
                ErrorCode = ErrorCodes.CreateStreamFailed
            };
        }

        // A missing ASR microphone counts as success with null Content, so callers must check
        // Content, not just Success, before using the stream.
        return new FlowExecutionResult<MicAudioStreamConfig>
        {
            Success = true,
            Content = null,
            ErrorCode = ErrorCodes.Success,
            Message = "未找到ASR音频设备，不处理"
        };
    }

    protected override string? JointRtspUrl(IDeviceService deviceService, CreateStreamResult data)
    {
        var scheme = data.EnableSSL ? "rtsps" : "rtsp";

        return $"{scheme}://{data.User}:{data.Password}@{deviceService.GetIntranetIPv4Address()}:{data.Port}{data.Url}";
    }

    /// <summary>
    /// 检查远程设备的健康状态。
    /// <para>
    /// - 校验策略及设备服务是否已初始化，若未初始化则直接返回不可用状态。
    /// - 获取发现的服务端点，并与配置文件中定义的服务端点进行比较验证。
    /// - 验证所有摄像头是否仍能被发现，若摄像头未创建或未发现，则返回相应的错误信息。
    /// </para>
    /// </summary>
    /// <returns>返回包含健康检查结果的 GarvifenClassroomHealthInfo 对象。</returns>
    protected override async Task<GarvifenClassroomHealthInfo> CheckRemoteDeviceHealthAsync()
    {
        // When a dependency is missing, the result is unhealthy with AiStrategyNotInitialize instead of an
        // exception being thrown.
        if (!Initialized || DeviceService == null || StrategyConfig == null || ServiceDiscoveryManager == null)
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize
            };
        }

        // Webcams is the camera list fixed when the config was built, so cameras connected later
        // are not checked.
        var cameras = StrategyConfig.Webcams;

        // DF15方案：检查开课时有没有创建摄像头？没有跳过
        if (cameras == null)
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline,
                Message = "开课时没有外接摄像机"
            };
        }

        // One discovery snapshot, taken with this method's name as the argument, is used for every
        // comparison below. Student cameras are checked before teacher presence: an empty student
        // list passes, but any recorded student camera missing from discovery fails first.
        var serviceItems = ServiceDiscoveryManager.
            GetAllDiscoveredServiceEndPoints(nameof(CheckRemoteDeviceHealthAsync));

        // 检测已创建的学生机摄像头的健康性
        if (cameras.Where(x => x.IsStudentCameraService()).Any(current =>
                !serviceItems.Any(camera => camera.IsSameService(current))))
        {
            // Health is not set here, so it keeps its default value from
            // GarvifenClassroomHealthInfo.
            return new GarvifenClassroomHealthInfo
            {
                ErrorCode = ErrorCodes.RecordingRemoteScCameraDeviceOffline,
                Message = "外部学生机摄像头掉线"
            };
        }

        // 获取全部已创建的教师机摄像头
        var teacherCameraServices = cameras.Where(x => x.IsTeacherCameraService()).ToList();

        // 检查教师机摄像头数量是否满足Garvifen的要求
        if (!teacherCameraServices.Any())
        {
            // A class started without a teacher camera gets the same TcCameraDeviceOffline code as
            // a teacher camera that drops out; only the Message differs.
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline,
                Message = "开课时没有外接教师机"
            };
        }

        // 逐步检查已创建的教师机摄像头的健康性
        if (teacherCameraServices.Any(current =>
                !serviceItems.Any(camera => camera.IsSameService(current))))
        {
            // A single recorded teacher camera missing from discovery is enough to fail, even if
            // other teacher cameras are still present.
            return new GarvifenClassroomHealthInfo
            {
                ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline,
                Message = "外部教师机摄像头掉线"
            };
        }

        // Reached only when at least one teacher camera was recorded and every recorded student
        // and teacher camera is still discovered.
        return new GarvifenClassroomHealthInfo
        {
            Health = true,
            ErrorCode = ErrorCodes.Success,
            Message = "外部设备健康性检测通过"
        };
    }
}
