/*
 * Runs a recorded virtual classroom through create, start, stop and crash recovery on top of
 * AiStrategyBase. CreateAsync gets a classroom config from the subclass and optional camera
 * firmware parameters, then posts them through the Garvifen HTTP service and keeps the returned
 * class id and max duration. StartAsync needs that id, so it must follow CreateAsync or
 * RecoveryAiStrategyBySaveInfo, and all three flows need ServicesInitialize to have run first.
 * GetCameraRtspStream builds up to two RTSP channels, a 1920x1080 playback channel and a wide
 * algorithm channel, and fills two dictionaries with the local cameras and microphone that feed
 * them. Those dictionaries are saved and restored for disaster recovery, and health checks compare
 * them against the live device list. Subclasses supply the classroom config, RTSP URL joining,
 * microphone audio stream and remote health check.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Classroom.Models;
using CalleLio.Device;
using CalleLio.DisasterRecovery;
using CalleLio.Garvifen;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.Platforms.Media;
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy.Standard;

/// <summary>
///     标准算法策略
/// </summary>
internal abstract class StandardAiStrategyBase : AiStrategyBase, IRecoverableStrategy
{
    /// <summary>
    ///     本地用于录制的摄像头信息
    /// </summary>
    protected Dictionary<string, StreamMediaDeviceInfo> LocalRecordingCameraInfos { get; } = new();

    /// <summary>
    ///     本地用于录制的麦克风信息
    /// </summary>
    protected Dictionary<string, StreamMediaDeviceInfo> LocalRecordingMicrophoneInfos { get; } = new();

    /// <inheritdoc />
    protected StandardAiStrategyBase(IServiceProvider serviceProvider) : base(serviceProvider)
    {

    }

    /// <summary>
    ///     媒体推流模块
    /// </summary>
    protected IPlatformImplMediaCaptureService? MediaCaptureService { get; private set; }

    /// <inheritdoc />
    protected override void ServicesInitialize(AiStrategyConfig aiStrategyConfig)
    {
        // Base services are set up first; only then is the media capture service resolved, so the
        // base state is ready before this class adds its own dependency.
        base.ServicesInitialize(aiStrategyConfig);

        // GetRequiredService throws when no implementation is registered, so a missing media
        // capture service fails here instead of leaving the property null.
        MediaCaptureService = ServiceProvider.GetRequiredService<IPlatformImplMediaCaptureService>();
    }

    public override async Task<FlowExecutionResult> CreateAsync()
    {
        Log.Message("[Strategy] 开始创建策略");

        // Every dependency the create flow uses is checked here, so the awaits below can use them
        // without null checks. An uninitialized strategy gets AiStrategyNotInitialize instead of
        // an exception.
        if (!Initialized || StrategyConfig == null || DeviceService == null || GarvifenHttpService == null || MediaCaptureService == null)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize,
            };
        }

        // The subclass builds the classroom config. A failed result is returned as it is, so its
        // own error code and message reach the caller.
        var createDtoResult = await GetClassroomConfigAsync(DeviceService, MediaCaptureService, StrategyConfig);
        if (!createDtoResult.Success)
        {
            return createDtoResult;
        }

        // Firmware parameters are optional. When the camera returns none, ExtraParam is sent as
        // null.
        var extraParam = await GetExtraParamAsync(MediaCaptureService);
        var param = new CreateVirtualClassParams
        {
            ClassroomConfigDto = createDtoResult.Content,
            AiStrategyConfig = StrategyConfig,
            ExtraParam = extraParam,
        };

        // CreateAsync has no try/catch, unlike StartAsync and StopAsync, so an exception from this
        // request reaches the caller.
        var httpResponse = await GarvifenHttpService.CreateVirtualClassAsync(param);

        if (!httpResponse.Success)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = $"启动录制失败，创建课堂接口调用失败",
                ErrorCode = ErrorCodes.RequestCreateClassFailed
            };
        }

        var createClassroomResult = httpResponse.Data;
        // MaxDuration is overwritten only by a positive server value. A zero or negative value, or
        // a null Data, keeps whatever MaxDuration already held.
        if (createClassroomResult is { MaxDuration: > 0 })
        {
            MaxDuration = createClassroomResult.MaxDuration;
        }

        // Uid is assigned even when the response or its id is null, so a previous id does not
        // survive a create that returns no id.
        Uid = createClassroomResult?.VirtualClassUid;

        // A blank or whitespace id is treated like a missing one and ends the create flow with
        // CreateClassResponseDataException.
        if (string.IsNullOrWhiteSpace(Uid))
        {
            return new FlowExecutionResult
            {
                Message = $"启动录制失败，获取到异常的启动参数",
                ErrorCode = ErrorCodes.CreateClassResponseDataException
            };
        }

        // The report call is not awaited, so success is returned without waiting for reporting to
        // finish.
        EsReporter.ReportFlowInfoAsync("StartClass", "成功获取到的启动参数", createClassroomResult);
        return new FlowExecutionResult
        {
            Success = true,
        };
    }

    public override async Task<FlowExecutionResult> StartAsync()
    {
        Log.Message("[Strategy] 开始启动策略");

        if (!Initialized || GarvifenHttpService == null || StrategyConfig == null)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize,
            };
        }

        // Uid is set only by CreateAsync or RecoveryAiStrategyBySaveInfo, so calling StartAsync
        // before either of them stops here.
        if (Uid == null)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = $"启动录制失败，获取到异常的启动参数，课堂Id为空",
                ErrorCode = ErrorCodes.CreateClassResponseDataException
            };
        }

        try
        {
            // The test-class flag from the strategy config goes with the start request, so test
            // classes and real classes are started through the same path.
            var startClassroomResult = await GarvifenHttpService.StartClassroomRecordingAsync(Uid, StrategyConfig.IsTestClass);

            if (!startClassroomResult)
            {
                return new FlowExecutionResult
                {
                    Success = false,
                    Message = $"启动录制失败，开启课堂接口调用失败",
                    ErrorCode = ErrorCodes.RequestStartClassFailed
                };
            }

            // IsRunning and StartTime change only after the server confirms the start. StartTime
            // is Unix milliseconds in UTC and is later saved as StartUtcTime.
            IsRunning = true;
            StartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            // The extra flow starts with the current MaxDuration and Uid but is not awaited, so
            // StartAsync returns success while that flow runs, and its outcome is not part of this
            // result.
            _ = ExtraFlowOnInitializeAsync(MaxDuration, Uid);

            return new FlowExecutionResult
            {
                Success = true,
            };
        }
        catch (Exception ex)
        {
            // The exception text is appended directly to the fixed message with no separator.
            return new FlowExecutionResult
            {
                Success = false,
                ErrorCode = ErrorCodes.StartClassUnknownException,
                Message = "启动录制失败，出现未知异常" + ex.Message
            };
        }
    }

    public override async Task<FlowExecutionResult<AiClassroomAlgorithmData>> StopAsync()
    {
        Log.Message("[Strategy] 开始结束策略");

        try
        {
            // Unlike StartAsync, the initialization check sits inside the try, so any exception on
            // the whole stop path becomes StopClassUnknownException.
            if (!Initialized || GarvifenHttpService == null || StrategyConfig == null)
            {
                return new FlowExecutionResult<AiClassroomAlgorithmData>
                {
                    Success = false,
                    Message = "策略未初始化",
                    ErrorCode = ErrorCodes.AiStrategyNotInitialize,
                };
            }

            // Local teardown runs before the stop request, so the recording-device dictionaries
            // are already cleared even if the server then fails to stop.
            await ExtraFlowOnExitAsync();

            // The server's data is returned in Content whether or not the stop succeeded, so
            // callers can still read any algorithm data that came back with a failure.
            var stopClassroom = await GarvifenHttpService.StopClassroomRecordingAsync(Uid, StrategyConfig.IsTestClass);
            if (stopClassroom.Success)
            {
                // IsRunning is cleared only on a successful stop, so a failed stop leaves the
                // strategy marked as running.
                IsRunning = false;
                EsReporter.ReportFlowInfoAsync("StopClass", "获取到结束数据", stopClassroom);

                return new FlowExecutionResult<AiClassroomAlgorithmData>
                {
                    Success = true,
                    Content = stopClassroom.Data
                };
            }

            return new FlowExecutionResult<AiClassroomAlgorithmData>
            {
                Success = false,
                ErrorCode = ErrorCodes.RequestStopClassFailed,
                Message = "停止录制服务失败",
                Content = stopClassroom.Data
            };
        }
        catch (Exception e)
        {
            return new FlowExecutionResult<AiClassroomAlgorithmData>
            {
                Success = false,
                ErrorCode = ErrorCodes.StopClassUnknownException,
                Message = "结束录制失败，出现未知异常" + e.Message
            };
        }
    }

    protected override async Task ExtraFlowOnExitAsync()
    {
        try
        {
            // After this clear, CheckLocalMediaCaptureDeviceHealthAsync reports the camera as
            // offline because the dictionary is empty. Exceptions from the base teardown are only
            // logged, so StopAsync still goes on to the server stop.
            LocalRecordingCameraInfos.Clear();
            LocalRecordingMicrophoneInfos.Clear();
            await base.ExtraFlowOnExitAsync();
        }
        catch (Exception e)
        {
            Log.Error("[Strategy] 执行结束时额外的流程出现异常", e);
        }
    }

    /// <summary>
    ///     获取额外的参数
    /// </summary>
    protected async Task<Dictionary<string, object>?> GetExtraParamAsync(IPlatformImplMediaCaptureService mediaCaptureService)
    {
        // A null firmware result gives a null dictionary rather than an empty one, so the request
        // then has no CameraParameters key at all.
        var param = await mediaCaptureService.GetCameraFirmwareParamAsync();

        if (param == null)
        {
            return null;
        }

        return new()
        {
            { "CameraParameters", param }
        };
    }

    protected virtual async Task<FlowExecutionResult<GarvifenCameraInfo>>
        GetCameraRtspStream(IDeviceService deviceService,
            IPlatformImplMediaCaptureService mediaCaptureService,
            MediaCaptureDeviceList captureDeviceList)
    {
        // Only CameraList is null-checked here. MicrophoneList is handed to SupportDevices as it
        // is, and whatever that returns decides whether audio is present.
        if (captureDeviceList?.CameraList == null)
        {
            return new FlowExecutionResult<GarvifenCameraInfo>
            {
                Message = "从媒体服务中获取设备列表失败",
                ErrorCode = ErrorCodes.GetCaptureDeviceListFailed,
            };
        }

        // The same microphone param is shared by both channels, so the 1080p and 8K entries always
        // report the same HasAudio value.
        var microphoneInfo = SupportDevices.GetPlaybackStreamMicrophoneInfo(captureDeviceList.MicrophoneList);
        var hasAudio = !string.IsNullOrWhiteSpace(microphoneInfo?.Id);
        var microphoneParam = new CreateMicrophoneStreamParam
        {
            Id = microphoneInfo?.Id,
        };
        // Each created stream adds one entry, so the list ends with zero, one or two channels.
        var recordingCameraStreamInfos = new List<GarvifenCameraStreamInfo>();

        //我们需要组合1080P和8K
        var getFhdCameraResult = GetRecordingCameraStreamInfo(captureDeviceList.CameraList, false);
        // A failure to find or create the 1080p stream is only reported, and the method still
        // tries the 8K stream, so either stream on its own is enough to succeed.
        if (getFhdCameraResult.Success)
        {
            var param = getFhdCameraResult.Content;
            // A successful GetRecordingCameraStreamInfo result always carries Content, which is
            // why the null-forgiving operator is used on it.
            var createFhdStreamInfo = await mediaCaptureService.CreateStreamAsync(param!, microphoneParam);
            if (createFhdStreamInfo != null)
            {
                // The subclass joins the RTSP URL. A blank address ends the whole method with
                // GetIpAddressFailed, even though the media stream itself was created.
                var streamAddress = JointRtspUrl(deviceService, createFhdStreamInfo);

                if (string.IsNullOrWhiteSpace(streamAddress))
                {
                    EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "RtspStream" }, "拼接rtsp地址失败", createFhdStreamInfo);
                    return new FlowExecutionResult<GarvifenCameraInfo>
                    {
                        Success = false,
                        ErrorCode = ErrorCodes.GetIpAddressFailed,
                        Message = "拼接rtsp地址失败"
                    };
                }

                // Channel 1 is the playback stream. Its Resolution string comes from the chosen
                // capability, for example "1920x1080".
                recordingCameraStreamInfos.Add(new()
                {
                    ChannelIndex = 1,
                    ChannelName = "回放流",
                    StreamProtocol = "rtsp",
                    StreamAddress = streamAddress,
                    HasAudio = hasAudio,
                    Resolution = param == null ? null : ($"{param.Width}x{param.Height}")
                });

                // At this point the list holds only the 1080p entry, so the camera dictionary gets
                // this camera with that single channel.
                RecordLocalCameraInfo(param?.Id, captureDeviceList.CameraList, recordingCameraStreamInfos);
                // The microphone is recorded with no stream entries, because no streamInfo is
                // passed in.
                RecordLocalMicrophoneInfo(microphoneInfo);
            }
            else
            {
                EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "RtspStream" }, "从媒体服务中创建1080P流失败");
            }
        }
        else
        {
            EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "RtspStream" }, "从媒体服务中创建1080P流失败", getFhdCameraResult);
        }

        //尝试添加8K流
        var getFuhdCameraResult = GetRecordingCameraStreamInfo(captureDeviceList.CameraList, true);
        // Handled the same way as the 1080p attempt: failures are only reported, and the result
        // depends on whether any channel was added.
        if (getFuhdCameraResult.Success)
        {
            var param = getFuhdCameraResult.Content;
            var createFuhdStreamInfo = await mediaCaptureService.CreateStreamAsync(param!, microphoneParam);
            if (createFuhdStreamInfo != null)
            {
                var streamAddress = JointRtspUrl(deviceService, createFuhdStreamInfo);

                if (string.IsNullOrWhiteSpace(streamAddress))
                {
                    EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "RtspStream" }, "拼接rtsp地址失败", createFuhdStreamInfo);
                    return new FlowExecutionResult<GarvifenCameraInfo>
                    {
                        Success = false,
                        ErrorCode = ErrorCodes.GetIpAddressFailed,
                        Message = "拼接rtsp地址失败"
                    };
                }

                // Channel 2 is the algorithm stream. For example, a 7680x4320 capability gives
                // Resolution "7680x4320". If both channels come from the same camera id, the call
                // below replaces that camera's entry with one listing both channels. If they come
                // from different cameras, each camera keeps its own entry.
                recordingCameraStreamInfos.Add(new()
                {
                    ChannelIndex = 2,
                    ChannelName = "算法流",
                    StreamProtocol = "rtsp",
                    StreamAddress = streamAddress,
                    HasAudio = hasAudio,
                    Resolution = param == null ? null : ($"{param.Width}x{param.Height}")
                });

                // The 1080p stream is listed too only when it comes from this camera.
                RecordLocalCameraInfo(param?.Id, captureDeviceList.CameraList, recordingCameraStreamInfos
                    .Where(x => x.ChannelIndex == 2 || param?.Id == getFhdCameraResult.Content?.Id).ToList());
                // The same microphone id is written again, so the microphone dictionary still
                // holds a single entry for it.
                RecordLocalMicrophoneInfo(microphoneInfo);
            }
            else
            {
                EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "RtspStream" }, "从媒体服务中创建8K流失败");
            }
        }
        else
        {
            EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "RtspStream" }, "从媒体服务中获取8K摄像头失败", getFuhdCameraResult);
        }

        // The list is empty only when both attempts failed to find a camera or create a stream,
        // because a blank RTSP address has already returned earlier.
        if (!recordingCameraStreamInfos.Any())
        {
            return new FlowExecutionResult<GarvifenCameraInfo>
            {
                Success = false,
                Message = "未能从媒体服务中创建任意可供使用的摄像头流",
                ErrorCode = ErrorCodes.CreateStreamFailed,
            };
        }

        // All channels are grouped under one front camera entry, even when they come from two
        // different physical cameras.
        return new FlowExecutionResult<GarvifenCameraInfo>
        {
            Success = true,
            Content = new()
            {
                Name = "一体机摄像头",
                Location = "FRONT",
                StreamList = recordingCameraStreamInfos
            }
        };
    }

    /// <summary>
    ///     查找适合用于录制课堂的摄像头信息
    /// </summary>
    /// <param name="cameraInfos">摄像头列表</param>
    /// <param name="isFUhd">输入true查找8K，输入false查询1080P</param>
    private FlowExecutionResult<CreateCameraStreamParam> GetRecordingCameraStreamInfo(IList<MediaCaptureCameraInfo> cameraInfos, bool isFUhd)
    {
        // Sensor cameras are tried first. Non-sensor cameras are searched only when no sensor
        // camera matches at all. A sensor camera that matches but lacks the needed resolution does
        // not trigger this fallback.
        var mediaCaptureCameraInfo = SupportDevices.GetMatchCameraInfo(cameraInfos
                .Where(x => x.IsSensor)
                .ToList(),
            isFUhd);
        mediaCaptureCameraInfo ??= SupportDevices.GetMatchCameraInfo(cameraInfos
                .Where(x => !x.IsSensor)
                .ToList(),
            isFUhd);

        if (mediaCaptureCameraInfo == null)
        {
            return new FlowExecutionResult<CreateCameraStreamParam>
            {
                Message = "从媒体服务中获取匹配的摄像头信息失败，未找到匹配的摄像头。",
                ErrorCode = ErrorCodes.CreateStreamFailed,
            };
        }

        // For 8K, any capability at least 7000 wide qualifies, and the tallest one is picked. For
        // example, with 3840x2160 and 7680x4320, only 7680x4320 passes. For 1080p only exactly
        // 1920x1080 matches, so a camera that offers only 1920x1200 fails.
        var recordCapability = isFUhd
            ? mediaCaptureCameraInfo.Capabilities?
                .Where(x => x.Width >= 7000)
                .MaxBy(x => x.Height)
            : mediaCaptureCameraInfo.Capabilities?
                .FirstOrDefault(x => x is { Width: 1920, Height: 1080 });
        if (recordCapability == null)
        {
            return new FlowExecutionResult<CreateCameraStreamParam>
            {
                Message = "从媒体服务中获取的摄像头不满足分辨率",
                ErrorCode = ErrorCodes.CreateStreamFailed,
            };
        }

        // The chosen camera's id and sensor flag are combined with the chosen resolution.
        // CreateStreamAsync consumes this, and GetCameraRtspStream formats its Resolution from it.
        return new FlowExecutionResult<CreateCameraStreamParam>
        {
            Success = true,
            Content = new()
            {
                Id = mediaCaptureCameraInfo.Id,
                IsSensor = mediaCaptureCameraInfo.IsSensor,
                Width = recordCapability.Width,
                Height = recordCapability.Height,
            }
        };
    }

    /// <summary>
    /// A blank id or a null camera list records nothing. The indexer replaces any existing entry
    /// for the same id instead of throwing. Name is null when the id is not in the list. Each
    /// stream is copied with IsForwarded set to false.
    /// </summary>
    protected void RecordLocalCameraInfo(string? localUsedCameraId, IList<MediaCaptureCameraInfo>? cameraList, IList<GarvifenCameraStreamInfo> streamInfos)
    {
        if (string.IsNullOrWhiteSpace(localUsedCameraId) || cameraList == null)
        {
            return;
        }

        LocalRecordingCameraInfos[localUsedCameraId] = new StreamMediaDeviceInfo
        {
            Id = localUsedCameraId,
            Name = cameraList.FirstOrDefault(x => x.Id == localUsedCameraId)?.Name,
            Location = "FRONT",
            StreamList = streamInfos.Select(x => new StreamMediaDeviceStreamInfo()
            {
                IsForwarded = false,
                ChannelIndex = x.ChannelIndex,
                ChannelName = x.ChannelName,
                StreamProtocol = x.StreamProtocol,
                StreamAddress = x.StreamAddress,
            }).ToList()
        };
    }

    /// <summary>
    /// This stores a microphone entry with zero or one stream. GetCameraRtspStream passes no
    /// stream, so its entries have an empty StreamList. A blank id records nothing, and the same id
    /// overwrites its earlier entry.
    /// </summary>
    protected void RecordLocalMicrophoneInfo(MediaCaptureMicrophoneInfo? microphoneInfo, StreamMediaDeviceStreamInfo? streamInfo = null)
    {
        var id = microphoneInfo?.Id;
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var streamList = new List<StreamMediaDeviceStreamInfo>();
        if (streamInfo != null)
        {
            streamList.Add(streamInfo);
        }

        LocalRecordingMicrophoneInfos[id] = new StreamMediaDeviceInfo
        {
            Location = "FRONT",
            Id = id,
            Name = microphoneInfo?.Name,
            StreamList = streamList,
        };
    }

    /// <summary>
    /// StartLocalTime adds the current local UTC offset to StartTime. For example, StartTime
    /// 1,000,000 with a +8h offset gives 1,000,000 + 28,800,000 = 29,800,000. The offset is read
    /// when the snapshot is taken, not when the class started.
    /// </summary>
    public virtual DisasterRecoverySaveInfo GetAiStrategySaveInfo()
    {
        return new DisasterRecoverySaveInfo
        {
            UserInfo = new()
            {
                UserId = Account?.UserId,
                UserToken = Account?.Token,
            },
            ClassInfo = new() //课程数据
            {
                ClassId = Uid,
                MaxDuration = MaxDuration,
                StartUtcTime = StartTime,
                BizCode = StrategyConfig?.BizCode,
                StartLocalTime = StartTime + (long)DateTimeOffset.Now.Offset.TotalMilliseconds
            },
            DeviceInfo = new() //课程设备数据
            {
                Webcams = StrategyConfig?.Webcams,
                LocalRecordingCameraInfos = LocalRecordingCameraInfos,
                LocalRecordingMicrophoneInfos = LocalRecordingMicrophoneInfos
            },
            GarvifenServerInfo = GarvifenServer,
            MediaProxyServerInfo = MediaProxyServer
        };
    }

    /// <summary>
    /// This restores state in place of CreateAsync and StartAsync, without calling the server.
    /// Dictionary.Add throws ArgumentException if a restored key is already present, so the
    /// dictionaries are expected to be empty, as they are after construction or after
    /// ExtraFlowOnExitAsync.
    /// </summary>
    public virtual void RecoveryAiStrategyBySaveInfo(DisasterRecoverySaveInfo recoverySaveInfo)
    {
        Log.Message("[Strategy] 恢复课程进度：开始恢复课堂");

        // When ClassInfo is null, Uid, StartTime and MaxDuration keep their current values, but
        // the strategy is still marked as running below.
        if (recoverySaveInfo.ClassInfo != null)
        {
            Uid = recoverySaveInfo.ClassInfo.ClassId;
            StartTime = recoverySaveInfo.ClassInfo.StartUtcTime;
            MaxDuration = recoverySaveInfo.ClassInfo.MaxDuration;
        }

        if (recoverySaveInfo.DeviceInfo?.LocalRecordingCameraInfos is { } cameraInfos)
        {
            foreach (var cameraInfo in cameraInfos)
            {
                LocalRecordingCameraInfos.Add(cameraInfo.Key, cameraInfo.Value);
            }
        }

        if (recoverySaveInfo.DeviceInfo?.LocalRecordingMicrophoneInfos is { } microphoneInfos)
        {
            foreach (var microphoneInfo in microphoneInfos)
            {
                LocalRecordingMicrophoneInfos.Add(microphoneInfo.Key, microphoneInfo.Value);
            }
        }

        // IsRunning is set without any server call. The extra flow is restarted as in StartAsync
        // but is not awaited, so this method returns while that flow runs.
        IsRunning = true;

        ExtraFlowOnInitializeAsync(MaxDuration, Uid).ConfigureAwait(false);

        Log.Message("[Strategy] 恢复课程进度：已恢复课堂");
    }

    protected override async Task<GarvifenClassroomHealthInfo> CheckClassroomHealthAsync()
    {
        // The checks run in order: base, then local devices, then remote. The first unhealthy
        // result is returned, so the remote check runs only when the local devices pass.
        var checkHealthResult = await base.CheckClassroomHealthAsync();
        if (!checkHealthResult.Health)
        {
            return checkHealthResult;
        }

        checkHealthResult = await CheckLocalMediaCaptureDeviceHealthAsync();
        if (!checkHealthResult.Health)
        {
            return checkHealthResult;
        }

        return await CheckRemoteDeviceHealthAsync();
    }

    protected virtual async Task<GarvifenClassroomHealthInfo> CheckLocalMediaCaptureDeviceHealthAsync()
    {
        if (!Initialized || MediaCaptureService == null)
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize
            };
        }

        // Empty dictionaries count as offline. For example, after a stop, or when no microphone
        // with an id matched during stream creation, this fails with the matching offline code.
        if (!LocalRecordingCameraInfos.Any())
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.RecordingCameraDeviceOffline,
                Message = "本地进行录制的摄像头掉线"
            };
        }

        if (!LocalRecordingMicrophoneInfos.Any())
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.RecordingMicrophoneDeviceOffline,
                Message = "本地进行录制的麦克风掉线"
            };
        }

        var localDeviceList = await MediaCaptureService.GetMediaCaptureDeviceList();
        // Both live lists are required. If either one is missing, no device can be compared, so
        // the check fails with UnableGetDeviceList.
        if (localDeviceList?.CameraList == null || localDeviceList.MicrophoneList == null)
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.UnableGetDeviceList,
                Message = "无法获取设备列表"
            };
        }

        // Ids are compared without regard to case, and the loop returns on the first recorded
        // device that is missing. The message prints the KeyValuePair, which formats as "[key,
        // value]".
        foreach (var item in LocalRecordingCameraInfos
                     .Where(item => !localDeviceList.CameraList
                         .Any(y => string.Equals(y.Id, item.Key, StringComparison.OrdinalIgnoreCase))))
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.RecordingCameraDeviceOffline,
                Message = $"本地进行录制的摄像头({item})掉线"
            };
        }

        foreach (var item in LocalRecordingMicrophoneInfos
                     .Where(item => !localDeviceList.MicrophoneList
                         .Any(y => string.Equals(y.Id, item.Key, StringComparison.OrdinalIgnoreCase))))
        {
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.RecordingMicrophoneDeviceOffline,
                Message = $"本地进行录制的麦克风({item})掉线"
            };
        }

        // The check passes only when every recorded camera and microphone id is still present in
        // the live device list.
        return new GarvifenClassroomHealthInfo
        {
            Health = true,
            ErrorCode = ErrorCodes.Success,
            Message = "本地设备健康性检测通过"
        };
    }

    /// <summary>
    ///     获取课堂配置Dto
    /// </summary>
    protected abstract Task<FlowExecutionResult<GarvifenClassroomConfigDto>> GetClassroomConfigAsync(IDeviceService deviceService,
        IPlatformImplMediaCaptureService mediaCaptureService,
        AiStrategyConfig strategyConfig);

    /// <summary>
    ///     获取到MIC音频流
    /// </summary>
    protected abstract Task<FlowExecutionResult<MicAudioStreamConfig>> GetMicAudioStream(IDeviceService deviceService,
        IPlatformImplMediaCaptureService mediaCaptureService,
        MediaCaptureDeviceList captureDeviceList);

    /// <summary>
    ///     获取到标准流
    /// </summary>
    protected abstract string JointRtspUrl(IDeviceService deviceService, CreateStreamResult data);

    /// <summary>
    ///     检查远程服务器的运行情况
    /// </summary>
    protected abstract Task<GarvifenClassroomHealthInfo> CheckRemoteDeviceHealthAsync();
}
