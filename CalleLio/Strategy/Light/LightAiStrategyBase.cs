/*
 * Implements the create, start and stop flow shared by light AI strategies against the Garvifen
 * HTTP service. CreateAsync must succeed first: it checks that the config yields external cameras,
 * sends the classroom and device description to create a virtual class, and stores the returned
 * MaxDuration and Uid. StartAsync uses that Uid to start recording and then launches the extra
 * start flow without awaiting it. StopAsync runs the extra exit flow before asking the server to
 * stop. Both extra flows also notify the IWB recording button service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Classroom.Models;
using CalleLio.Device;
using CalleLio.Garvifen;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.Platforms.Device;
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy.Light;

internal abstract class LightAiStrategyBase(IServiceProvider serviceProvider) : AiStrategyBase(serviceProvider)
{
    protected IPlatformImplIwbRecordingButtonService? IwbRecordingButtonService { get; private set; }

    protected override void ServicesInitialize(AiStrategyConfig aiStrategyConfig)
    {
        base.ServicesInitialize(aiStrategyConfig);
        // GetRequiredService throws when the service is not registered, so the property is
        // non-null after this step; before it, the null-conditional calls in the extra flows skip
        // the notification.
        IwbRecordingButtonService = ServiceProvider.GetRequiredService<IPlatformImplIwbRecordingButtonService>();
    }

    #region 启动录制
    /// <summary>
    /// 调用创建课堂接口，获取录制配置
    /// </summary>
    /// <returns></returns>
    public override async Task<FlowExecutionResult> CreateAsync()
    {
        Log.Message("[Strategy] 开始通知服务端创建策略");
        if (!Initialized || StrategyConfig == null || DeviceService == null || GarvifenHttpService == null)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize
            };
        }

        // 调用创建课堂接口，获取录制配置
        var externalCameras = StrategyConfig.GetExternalCameraInfo();

        // Checked here so that no class is created without cameras; GetClassroomConfigDto later
        // reads the same camera list again from the config.
        if (externalCameras.Count <= 0)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "未能从设备发现服务找到可供使用的摄像头",
                ErrorCode = ErrorCodes.CameraNotExist
            };
        }

        var configDto = await GetClassroomConfigDto(DeviceService, StrategyConfig);

        var createClassParams = new CreateVirtualClassParams
        {
            ClassroomConfigDto = configDto,
            AiStrategyConfig = StrategyConfig
        };
        var createResponse = await GarvifenHttpService.CreateVirtualClassAsync(createClassParams);
        if (!createResponse.Success)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "启动录制失败，创建课堂接口调用失败",
                ErrorCode = ErrorCodes.RequestCreateClassFailed
            };
        }

        var configData = createResponse.Data;
        // A missing or non-positive MaxDuration keeps the value MaxDuration already had; for
        // example, a response with 0 leaves it unchanged.
        if (configData is { MaxDuration: > 0 })
        {
            MaxDuration = configData.MaxDuration;
        }

        // Assigned before the check, so a response without data clears any earlier Uid even though
        // this call then fails.
        Uid = configData?.VirtualClassUid;
        if (string.IsNullOrWhiteSpace(Uid))
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "启动录制失败，获取到异常的启动参数",
                ErrorCode = ErrorCodes.CreateClassResponseDataException
            };
        }

        _ = EsReporter.ReportFlowInfoAsync("Strategy", "创建策略成功，成功获取到有效的策略配置参数", configData);
        return new FlowExecutionResult
        {
            Success = true,
            ErrorCode = ErrorCodes.Success
        };
    }

    /// <summary>
    //   调用启动录制接口，开始录制
    /// </summary>
    public override async Task<FlowExecutionResult> StartAsync()
    {
        Log.Message("[Strategy] 开始启动策略");
        if (!Initialized || StrategyConfig == null || GarvifenHttpService == null)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize
            };
        }

        // Uid is set only by CreateAsync, so that call must come before this one.
        if (Uid == null)
        {
            return new FlowExecutionResult
            {
                Success = false,
                Message = "启动策略失败，获取到异常的启动参数，课堂Id为空",
                ErrorCode = ErrorCodes.CreateClassResponseDataException
            };
        }

        // 调用命令启动录制
        try
        {
            var result = await GarvifenHttpService.StartClassroomRecordingAsync(Uid, StrategyConfig.IsTestClass);

            if (!result)
            {
                return new FlowExecutionResult
                {
                    Success = false,
                    Message = "启动录制失败，开启课堂接口调用失败",
                    ErrorCode = ErrorCodes.RequestStartClassFailed
                };
            }

            IsRunning = true;
            // The start time is recorded in Unix milliseconds, and only after the server has
            // accepted the start request.
            StartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Not awaited: the success result returns without waiting for the extra start flow,
            // and any exception from that flow ends up in the discarded task rather than in the
            // catch below.
            _ = ExtraFlowOnInitializeAsync(MaxDuration, Uid);

            return new FlowExecutionResult
            {
                Success = true,
                ErrorCode = ErrorCodes.Success
            };
        }
        catch (Exception e)
        {
            // Any exception from the start request becomes a failed result, with the exception
            // message appended to the text.
            return new FlowExecutionResult
            {
                Success = false,
                ErrorCode = ErrorCodes.StartClassUnknownException,
                Message = "启动录制失败，出现未知异常" + e.Message
            };
        }
    }

    #endregion

    #region 结束录制
    /// <summary>
    /// 结束当前策略的运行
    /// </summary>
    /// <returns></returns>
    public override async Task<FlowExecutionResult<AiClassroomAlgorithmData>> StopAsync()
    {
        Log.Message("[Strategy] 开始结束策略");
        try
        {
            if (!Initialized || GarvifenHttpService == null || StrategyConfig == null)
            {
                return new FlowExecutionResult<AiClassroomAlgorithmData>
                {
                    Success = false,
                    Message = "策略未初始化",
                    ErrorCode = ErrorCodes.AiStrategyNotInitialize
                };
            }

            // The exit flow, including the record-end notification, runs before the stop request
            // and regardless of whether that request later succeeds.
            await ExtraFlowOnExitAsync();

            // 请求停止录制
            var stopRet = await GarvifenHttpService.StopClassroomRecordingAsync(Uid, StrategyConfig.IsTestClass);
            if (stopRet.Success)
            {
                // IsRunning is cleared only on success; after a failed stop the strategy still
                // reports that it is running.
                IsRunning = false;
                _ = EsReporter.ReportFlowInfoAsync("StopClass", "获取到结束数据", stopRet);
                return new FlowExecutionResult<AiClassroomAlgorithmData>
                {
                    Success = true,
                    ErrorCode = ErrorCodes.Success,
                    Content = stopRet.Data
                };
            }

            // The server's data is passed on even on failure, so callers still see whatever the
            // stop response carried.
            return new FlowExecutionResult<AiClassroomAlgorithmData>
            {
                Success = false,
                ErrorCode = ErrorCodes.RequestStopClassFailed,
                Message = "停止录制服务失败",
                Content = stopRet.Data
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

    #endregion

    protected override async Task ExtraFlowOnInitializeAsync(int maxDuration, string virtualClassUid)
    {
        await base.ExtraFlowOnInitializeAsync(maxDuration, virtualClassUid);
        // The record-begin notice is sent after the base start flow has finished.
        IwbRecordingButtonService?.NotifyRecordBeginStateAsync();
    }

    protected override async Task ExtraFlowOnExitAsync()
    {
        await base.ExtraFlowOnExitAsync();
        // Mirrors the start flow: the base exit flow runs first, then the record-end notice is
        // sent.
        IwbRecordingButtonService?.NotifyRecordEndStateAsync();
    }

    private async Task<GarvifenClassroomConfigDto> GetClassroomConfigDto(IDeviceService deviceService, AiStrategyConfig aiStrategyConfig)
    {
        // DeviceId and SchoolInfo stay null when no IoT service info is returned.
        var iotServiceInfo = await deviceService.GetIotServiceInfoAsync(true);

        // 设备信息
        var machineConfigDto = new GarvifenMachineConfigDto
        {
            MacAddress = deviceService.GetMacFromSystem(),
            DeviceId = iotServiceInfo?.DeviceId,
            SchoolInfo = iotServiceInfo?.SchoolInfoStr,
            MachineType = new MachineTypeDto
            {
                IsSeventhMachine = deviceService.Is7GenMachine,
                IsVelsatecMachine = deviceService.IsVelsatecMachine,
                MachineModel = deviceService.MachineModel
            }
        };

        var classroomConfig = new GarvifenClassroomConfigDto
        {
            MachineConfigDto = machineConfigDto
        };
        // CameraInfos is filled from the config's webcams, the same list that CreateAsync counted
        // before calling this method.
        classroomConfig.CameraInfos ??= [];
        classroomConfig.CameraInfos.AddRange(aiStrategyConfig.GetExternalCameraInfo());
        return classroomConfig;
    }
}
