/*
 * Builds the classroom configuration for this AI strategy from locally discovered capture devices,
 * and checks whether devices being recorded are still present. GetClassroomConfigAsync lists the
 * devices and stops early if there are no microphones. It then calls GetMicAudioStream for the ASR
 * stream and assembles machine details from the device service and IoT info. It also collects
 * external cameras plus an optional local camera stream, and attaches a desktop stream from
 * GetDesktopStreamConfig. The whole flow fails only when microphones are missing or the ASR stream
 * fails; camera and desktop failures are reported and skipped. The health checks rely on the base
 * class's Initialized flag, MediaCaptureService and local recording collections, so they presume
 * the strategy was set up first.
 */
using Microsoft.Extensions.Logging;
using CalleLio.Device;
using CalleLio.Garvifen.Models;
using CalleLio.Logging;
using CalleLio.Platforms.Media;
using CalleLio.Strategy.Models;
using System.Net;

namespace CalleLio.Strategy.Standard
{
    /// <summary>
    /// Norvavan 指标分析功能 AI 标准策略
    /// </summary>
    internal class NorvavanInsightStandardAiStrategy : StandardAiStrategyBase
    {
        public NorvavanInsightStandardAiStrategy(IServiceProvider serviceProvider) : base(serviceProvider)
        {

        }

        public override AiStrategyType StrategyType => AiStrategyType.Flux;


        /// <summary>
        /// 配置信息获取
        /// </summary>
        /// <param name="deviceService"></param>
        /// <param name="mediaCaptureService"></param>
        /// <param name="strategyConfig"></param>
        /// <returns></returns>
        protected override async Task<FlowExecutionResult<GarvifenClassroomConfigDto>> GetClassroomConfigAsync(
            IDeviceService deviceService,
            IPlatformImplMediaCaptureService mediaCaptureService,
            AiStrategyConfig strategyConfig)
        {
            //获取本地流化设备
            MediaCaptureDeviceList? captureDeviceList = await mediaCaptureService.GetMediaCaptureDeviceList();
            // The null-conditional access hands null lists to the report when discovery returns
            // nothing, and the report is sent before the microphone check, so even a failed
            // discovery is reported.
            mediaCaptureService.ReportMediaCaptureDeviceInfoAsync(captureDeviceList?.MicrophoneList, captureDeviceList?.CameraList);
            //如果麦克风设备列表都没有就返回注定是错误的了，应该尽快退出
            if (captureDeviceList?.MicrophoneList?.Any() != true)
            {
                // `?.Any() != true` treats a null device list, a null microphone list and an empty
                // microphone list the same way, since null and false all differ from true.
                return new FlowExecutionResult<GarvifenClassroomConfigDto>()
                {
                    Success = false,
                    Message = "未能从设备发现服务找到可供使用的麦克风",
                    ErrorCode = ErrorCodes.MicrophoneNotExist,
                };
            }
            //ASR音频流处理
            FlowExecutionResult<MicAudioStreamConfig?> micAudioStreamFlow = await GetMicAudioStream(deviceService, mediaCaptureService, captureDeviceList);
            // A failed ASR stream aborts the whole configuration and forwards its message and
            // code. A success with null Content, meaning no ASR-capable microphone, passes
            // through.
            if (!micAudioStreamFlow.Success)
            {
                return new FlowExecutionResult<GarvifenClassroomConfigDto>()
                {
                    Success = false,
                    Message = micAudioStreamFlow.Message,
                    ErrorCode = micAudioStreamFlow.ErrorCode,
                };
            }

            //IoT服务器信息
            IotServiceInfo? iotServiceInfo = await deviceService.GetIotServiceInfoAsync(true);
            // If the IoT info is unavailable, DeviceId and SchoolInfo are simply null; the flow
            // does not fail on that.
            GarvifenMachineConfigDto machineConfigDto = new()
            {
                MacAddress = deviceService.GetMacFromSystem(),
                DeviceId = iotServiceInfo?.DeviceId,
                SchoolInfo = iotServiceInfo?.SchoolInfoStr,
                MachineType = new MachineTypeDto()
                {
                    IsSeventhMachine = deviceService.Is7GenMachine,
                    IsVelsatecMachine = deviceService.IsVelsatecMachine,
                    MachineModel = deviceService.MachineModel,
                }
            };

            // captureDeviceList is non-null here because the microphone check above returned
            // otherwise. MicAudioStreamConfig can be null when no ASR microphone was selected.
            GarvifenClassroomConfigDto result = new()
            {
                MicrophoneInfos = DeviceConverter.ToGarvifenMicrophoneInfos(captureDeviceList.MicrophoneList)?.ToList(),
                MicAudioStreamConfig = micAudioStreamFlow.Content,
                MachineConfigDto = machineConfigDto,
            };

            //获取摄像头流信息
            result.CameraInfos ??= [];
            // CameraInfos is not set in the initializer, so `??=` creates the list first. External
            // cameras from the strategy config are added before any local camera, so they come
            // first in the list.
            result.CameraInfos.AddRange(AiStrategyConfigHelper.GetExternalCameraInfo(strategyConfig));
            // A null CameraList makes the lifted comparison false, so the camera stream step is
            // skipped without error.
            if (captureDeviceList.CameraList?.Count > 0)
            {
                FlowExecutionResult<GarvifenCameraInfo?> cameraFlowResult = await GetCameraRtspStream(deviceService, mediaCaptureService, captureDeviceList);
                if (cameraFlowResult.Success)
                {
                    GarvifenCameraInfo? cameraInfo = cameraFlowResult.Content;
                    // A successful camera flow with null Content adds nothing, leaving only the
                    // external cameras.
                    if (cameraInfo != null)
                    {
                        result.CameraInfos.Add(cameraInfo);
                    }
                }
                else
                {
                    // Camera stream failure is reported together with the failed result and
                    // otherwise ignored; the configuration still succeeds without a local camera.
                    EsReporter.ReportExceptionAsync(
                        ["Strategy", "MediaCapture", "CameraStream"],
                        message: cameraFlowResult.Message ?? "流媒体服务异常，无法创建流服务",
                        needEncryptedData: cameraFlowResult);
                }
            }
            //获取桌面流信息
            FlowExecutionResult<DesktopStreamConfigDto?> desktopStreamFlowResult = await GetDesktopStreamConfig(deviceService, mediaCaptureService, captureDeviceList);
            if (desktopStreamFlowResult.Success)
            {
                // On failure DesktopStreamConfigDto stays unset, and the failure is only reported
                // below.
                result.MachineConfigDto.DesktopStreamConfigDto = desktopStreamFlowResult.Content;
            }
            else
            {
                EsReporter.ReportExceptionAsync(
                    ["Strategy", "MediaCapture", "DesktopStream"],
                    message: desktopStreamFlowResult.Message ?? "流媒体服务异常，无法创建卓面流服务",
                    needEncryptedData: desktopStreamFlowResult);
            }

            // Success here does not mean camera or desktop streams exist; only the microphone and
            // ASR steps were required.
            return new FlowExecutionResult<GarvifenClassroomConfigDto>()
            {
                Success = true,
                ErrorCode = ErrorCodes.Success,
                Content = result,
            };
        }

        /// <summary>
        /// 创建本地音频ASR流
        /// </summary>
        /// <param name="deviceService"></param>
        /// <param name="mediaCaptureService"></param>
        /// <param name="captureDeviceList"></param>
        /// <returns></returns>
        protected override async Task<FlowExecutionResult<MicAudioStreamConfig?>> GetMicAudioStream(
            IDeviceService deviceService,
            IPlatformImplMediaCaptureService mediaCaptureService,
            MediaCaptureDeviceList? captureDeviceList)
        {
            //音频ASR设备检测
            List<MediaCaptureMicrophoneInfo>? microphoneInfos = captureDeviceList?.MicrophoneList;
            // Chooses which microphone, if any, receives the playback ASR stream. Null sends
            // control to the branch that returns success with no config.
            MediaCaptureMicrophoneInfo? microphoneInfo = SupportDevices.GetPlaybackStreamMicrophoneInfo(microphoneInfos);

            if (microphoneInfo != null)
            {
                CreateStreamResult? playbackStreamResult = await mediaCaptureService.CreateStreamAsync(
                    null,
                    new CreateMicrophoneStreamParam { Id = microphoneInfo.Id });
                if (playbackStreamResult != null)
                {
                    string? rtspUrl = JointRtspUrl(deviceService, playbackStreamResult);
                    // Success depends only on the address being non-blank, and a blank one maps to
                    // GetIpAddressFailed. The Content below is still filled with that blank
                    // address.
                    bool status = !string.IsNullOrWhiteSpace(rtspUrl);
                    if (status)
                    {
                        // The microphone is recorded only when a usable address exists, as
                        // non-forwarded channel 1 over rtsp.
                        RecordLocalMicrophoneInfo(microphoneInfo, new StreamMediaDeviceStreamInfo
                        {
                            IsForwarded = false,
                            ChannelIndex = 1,
                            ChannelName = "回放流",
                            StreamProtocol = "rtsp",
                            StreamAddress = rtspUrl
                        });
                    }
                    return new FlowExecutionResult<MicAudioStreamConfig?>
                    {
                        Success = status,
                        ErrorCode = status ? ErrorCodes.Success : ErrorCodes.GetIpAddressFailed,
                        Content = new MicAudioStreamConfig()
                        {
                            StreamProtocol = "rtsp",
                            StreamAddress = rtspUrl
                        }
                    };
                }
                else
                {
                    // A null result from the media service is both reported and returned as
                    // CreateStreamFailed, which makes GetClassroomConfigAsync fail.
                    EsReporter.ReportExceptionAsync(
                        ["Strategy", "MediaCapture", "ASRStream"],
                        message: "从媒体服务中创建ASR音频流失败");
                    return new FlowExecutionResult<MicAudioStreamConfig?>()
                    {
                        Success = false,
                        Message = "从媒体服务中创建ASR音频流失败",
                        ErrorCode = ErrorCodes.CreateStreamFailed,
                    };
                }
            }
            else
            {
                // Having no supported ASR microphone is not an error: Success is true with null
                // Content, so the classroom configuration continues without an ASR stream.
                return new FlowExecutionResult<MicAudioStreamConfig?>()
                {
                    Success = true,
                    Content = null,
                    ErrorCode = ErrorCodes.Success,
                    Message = "未找到ASR音频设备，不处理"
                };
            }
        }

        /// <summary>
        /// 创建桌面流转服务
        /// </summary>
        /// <param name="deviceService"></param>
        /// <param name="mediaCaptureService"></param>
        /// <param name="captureDeviceList"></param>
        /// <returns></returns>
        public async Task<FlowExecutionResult<DesktopStreamConfigDto?>> GetDesktopStreamConfig(
            IDeviceService deviceService,
            IPlatformImplMediaCaptureService mediaCaptureService,
            MediaCaptureDeviceList? captureDeviceList)
        {
            //桌面流
            List<MediaCaptureScreenInfo>? screenInfos = captureDeviceList?.ScreenList;
            // A null or empty screen list fails with GetDesktopStreamConfigFailed;
            // GetClassroomConfigAsync only reports this and carries on.
            if (screenInfos == null || screenInfos.Count == 0)
            {
                return new FlowExecutionResult<DesktopStreamConfigDto?>()
                {
                    Success = false,
                    Message = "未找到可用的桌面流设备",
                    ErrorCode = ErrorCodes.GetDesktopStreamConfigFailed,
                };
            }
            //创建桌面直播流
            CreateScreenStreamParam createStreamParam = new()
            {
                Id = screenInfos[0].Id,
                Width = 1920,
                Height = 1080,
            };
            // Only the first screen is streamed, at a fixed 1920x1080.
            CreateStreamResult? streamResult = await mediaCaptureService.CreateScreenStreamAsync(createStreamParam);
            if (streamResult != null)
            {
                // Success follows solely from the media service returning a result; the built
                // address itself is not inspected here.
                string? streamUrl = JointRtspUrl(deviceService, streamResult);
                return new FlowExecutionResult<DesktopStreamConfigDto?>()
                {
                    Success = true,
                    ErrorCode = ErrorCodes.Success,
                    Content = new DesktopStreamConfigDto()
                    {
                        StreamProtocol = "rtsp",
                        StreamAddress = streamUrl,
                    }
                };
            }
            else
            {
                EsReporter.ReportExceptionAsync(["Strategy", "MediaCapture", "DesktopStream"], message: "从媒体服务中创建桌面流失败");
                return new FlowExecutionResult<DesktopStreamConfigDto?>()
                {
                    Success = false,
                    Message = "从媒体服务中创建桌面流失败",
                    ErrorCode = ErrorCodes.CreateStreamFailed,
                };
            }
        }

        protected override string JointRtspUrl(IDeviceService deviceService, CreateStreamResult? data)
        {
            string type = data!.EnableSSL ? "rtsps" : "rtsp";

            return $"{type}://{data.User}:{data.Password}@{IPAddress.Loopback}:{data.Port}{data.Url}";
        }

        /// <summary>
        /// 本地媒体捕获组件健康性检测（自带的音频流）
        /// </summary>
        /// <returns></returns>
        protected override async Task<GarvifenClassroomHealthInfo> CheckLocalMediaCaptureDeviceHealthAsync()
        {
            // Without initialization or a media service, no device list can be fetched, so the
            // check fails immediately.
            if (Initialized == false || MediaCaptureService == null)
            {
                return new GarvifenClassroomHealthInfo() { Health = false, Message = "策略未初始化", ErrorCode = ErrorCodes.AiStrategyNotInitialize };
            }
            //该组件应该枚举出整个系统存在的本来正在录制的设备进行检测（不能直接捕获全部不然会发生误报）
            //麦克风熔断检定
            if (LocalRecordingMicrophoneInfos.Any() == false)
            {
                // An empty set of recorded microphones counts as an offline microphone, and is
                // decided before the device list is even queried.
                return new GarvifenClassroomHealthInfo()
                {
                    Health = false,
                    ErrorCode = ErrorCodes.RecordingMicrophoneDeviceOffline,
                    Message = "本地进行录制的麦克风掉线"
                };
            }

            //获取系统中现存的全部设备
            MediaCaptureDeviceList? localDeviceList = await MediaCaptureService.GetMediaCaptureDeviceList();
            // Null lists mean the device list could not be read. Empty lists pass this check, and
            // then every recorded device is judged missing below.
            if (localDeviceList?.CameraList == null || localDeviceList.MicrophoneList == null)
            {
                return new GarvifenClassroomHealthInfo()
                {
                    Health = false,
                    ErrorCode = ErrorCodes.UnableGetDeviceList,
                    Message = "无法获取设备列表"
                };
            }

            //摄像头没有采集到了
            foreach (var item in LocalRecordingCameraInfos.Where(item =>
                       localDeviceList.CameraList.Any(y => string.Equals(y.Id, item.Key, StringComparison.OrdinalIgnoreCase)) == false))
            {
                // Returns at the first recorded camera whose key matches no current camera ID,
                // compared case-insensitively. Cameras are checked before microphones, and an
                // empty set of recorded cameras passes.
                return new GarvifenClassroomHealthInfo()
                {
                    Health = false,
                    ErrorCode = ErrorCodes.RecordingCameraDeviceOffline,
                    Message = $"本地进行录制的摄像头({item})掉线"
                };
            }
            //麦克风没有采集到了
            foreach (var item in LocalRecordingMicrophoneInfos.Where(item =>
                       localDeviceList.MicrophoneList.Any(y => string.Equals(y.Id, item.Key, StringComparison.OrdinalIgnoreCase)) == false))
            {
                // Same rule for microphones: the first recorded key absent from the current
                // microphone list ends the check as offline.
                return new GarvifenClassroomHealthInfo()
                {
                    Health = false,
                    ErrorCode = ErrorCodes.RecordingMicrophoneDeviceOffline,
                    Message = $"本地进行录制的麦克风({item})掉线"
                };
            }

            // Healthy only when every recorded camera and microphone was found in the current
            // device list.
            return new GarvifenClassroomHealthInfo() { Health = true, ErrorCode = ErrorCodes.Success, Message = "本地设备健康性检测通过" };
        }

        protected override Task<GarvifenClassroomHealthInfo> CheckRemoteDeviceHealthAsync()
        {
            // Remote device health is always reported as healthy, without any check.
            return Task.FromResult(new GarvifenClassroomHealthInfo() { Health = true });
        }
    }
}
