/*
 * Runs the service side of an IPC channel with the sidebar. It answers sidebar requests to check
 * the environment, start and stop classroom recording, read live classroom figures, inspect saved
 * recovery data and read the DF16 binding. It also pushes health and timeout notices back to the
 * sidebar's own endpoint. The constructor only builds the provider; Initialize must then run once
 * to register every request handler, start the server and subscribe to the classroom service's two
 * events, which Dispose detaches again. A start request sets the reporter's user id, and a stop
 * request clears both the user id and the class id.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;
using dotnetCampus.Ipc.IpcRouteds.DirectRouteds;
using dotnetCampus.Ipc.Pipes;
using FenvaRix.Account;
using FenvaRix.Avalonia.SchoolBindingHint;
using Newtonsoft.Json;
using CalleLio;
using CalleLio.Classroom;
using CalleLio.Classroom.Models;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.DisasterRecovery;
using CalleLio.Environment;
using CalleLio.HttpService;
using CalleLio.Ipc;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy.Models;

namespace FenvaRix.Services;

/// <summary>
/// 侧边栏IPC服务类，用于处理监听侧边栏IPC通信请求
/// </summary>
internal class SidebarIpcService : ISidebarIpcService, IDisposable
{
    /// <summary>
    /// 教室连接服务
    /// </summary>
    private readonly IAiClassroomService _classroomService;

    /// <summary>
    /// 环境依赖健康监听服务
    /// </summary>
    private readonly IEnvironmentService _environmentService;

    /// <summary>
    /// 账户信息服务
    /// </summary>
    private readonly IVelsatecAccountService _accountService;

    /// <summary>
    /// 设备信息服务
    /// </summary>
    private readonly IDeviceService _deviceService;

    /// <summary>
    /// IPC服务代理
    /// </summary>
    private readonly JsonIpcDirectRoutedProvider _ipcProvider;

    /// <summary>
    /// 服务端IPC工具包标识
    /// </summary>
    private const string ServerIpcEndpointName = "FenvaRix_Server_IPC_V1";
    /// <summary>
    /// Endpoint name of the sidebar's own IPC server. NotifyToSidebarAsync connects to it as a
    /// client to push notices, while ServerIpcEndpointName names the server this class hosts.
    /// </summary>
    private const string SidebarIpcEndpointName = "FenvaRix_Sidebar_IPC_V1";

    /// <summary>
    /// IPC通知侧边栏环境定义的消息标识
    /// </summary>
    private const string UpdateHealthStatusMessageId = "UpdateHealthStatus";

    /// <summary>
    /// IPC请求侧边栏停止录制的消息标识
    /// </summary>
    private const string RecordingTimeoutMessageId = "RecordingTimeoutToExit";

    /// <summary>
    /// IPC请求开始录制的消息标识
    /// </summary>
    private const string StartRecordingMessageId = "StartRecord";

    /// <summary>
    /// IPC请求结束录制的消息标识
    /// </summary>
    private const string StopRecordingMessageId = "StopRecord";

    /// <summary>
    /// IPC请求课堂实况数据的消息标识
    /// </summary>
    private const string UpdateSpeechInfoMessageId = "UpdateSpeechInfo";

    /// <summary>
    /// IPC请求检测容灾信息指数的消息标识
    /// </summary>
    private const string GetDisasterRecoverySaveInfoMessageId = "GetDisasterRecoverySaveInfo";
    
    /// <summary>
    /// IPC获取环境可用性的消息标识
    /// </summary>
    private const string GetEnvironmentAvailabilityMessageId = "CheckEnvironmentAvailability";
    /// <summary>
    /// IPC获取设备激活数据的消息标识
    /// </summary>
    private const string GetDeviceActivationInfoMessageId = "GetDeviceActivationInfo";

    /// <summary>
    /// 创建侧边栏IPC服务
    /// </summary>
    /// <param name="deviceService"></param>
    /// <param name="classroomService"></param>
    /// <param name="environmentService"></param>
    /// <param name="accountService"></param>
    /// <param name="configurationService"></param>
    public SidebarIpcService(
        IDeviceService deviceService,
        IAiClassroomService classroomService,
        IEnvironmentService environmentService,
        IVelsatecAccountService accountService,
        IConfigurationService configurationService)
    {
        _deviceService = deviceService;
        _classroomService = classroomService;
        _environmentService = environmentService;
        _accountService = accountService;
        // The provider is hosted under ServerIpcEndpointName. The debug flag's value at
        // construction time is what gets passed to the configuration factory.
        _ipcProvider = new(new IpcProvider(
            ServerIpcEndpointName, IpcConfigurationFactory.CreateDefaultConfiguration(configurationService.Debug.IpcDebugLogEnabled)));
        Log.Message("[服务初始化] [SidebarIpcService] 侧边栏IPC服务已加载");
    }
    
    /// <summary>
    /// 初始化IPC服务，初始化处理各接口
    /// </summary>
    public void Initialize()
    {
        // Handlers declared with only a response type take no payload from the sidebar; the others
        // receive a deserialized argument object.
        _ipcProvider.AddRequestHandler<IpcResponseMessage<DeviceActivationInfoData>>(
            GetDeviceActivationInfoMessageId, OnGetDeviceActivationInfoAsync);
        // The lambda passes the argument to the handler. In this response, ErrorCode carries the
        // environmental state rather than an error code; see OnCheckEnvironmentAvailabilityAsync.
        _ipcProvider.AddRequestHandler<SidebarCheckEnvironmentInfoArgument, IpcResponseMessage<int>>(
            GetEnvironmentAvailabilityMessageId, argument => OnCheckEnvironmentAvailabilityAsync(argument));
        _ipcProvider.AddRequestHandler<SidebarStartRecordArgument, IpcResponseMessage<SidebarClassStartResult>>(
            StartRecordingMessageId, argument => OnStartRecordAsync(argument));
        _ipcProvider.AddRequestHandler<IpcResponseMessage<SidebarClassEndStatisticsData>>(StopRecordingMessageId, OnStopRecordAsync);
        _ipcProvider.AddRequestHandler<IpcResponseMessage<AiClassroomAlgorithmData>>(
            UpdateSpeechInfoMessageId, OnGetAlgorithmDataAsync);
        _ipcProvider.AddRequestHandler<IpcResponseMessage<DisasterRecoverySaveInfo>>(
            GetDisasterRecoverySaveInfoMessageId, OnGetDisasterRecoverySaveInfoAsync);
        // Starts listening only after all six request handlers have been registered.
        _ipcProvider.StartServer();
        // 监听健康状态变化
        _classroomService.HealthChanged += OnHealthStatusChanged;
        // Each call to Initialize adds another subscription to these events, so the method is
        // expected to run once per instance.
        _classroomService.ClassroomTimeout += OnClassroomTimeout;
        Log.Message("[IPC] 侧边栏IPC服务已初始化");
    }

    /// <summary>
    ///  释放资源
    /// </summary>
    public void Dispose()
    {
        // Detaches both classroom event handlers so that no further health or timeout notices are
        // pushed after disposal.
        _classroomService.HealthChanged -= OnHealthStatusChanged;
        _classroomService.ClassroomTimeout -= OnClassroomTimeout;
    }

    /// <summary>
    /// 处理监听到健康状态发生变化
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnHealthStatusChanged(object? sender, AiClassroomHealthChangedEventArgs e)
    {
        // Health changes are forwarded only on adapted devices; on any other device the event is
        // dropped silently.
        if (!_deviceService.IsAdaptedDevice)
            return;
        // The notify task is not awaited, so the event handler returns before the sidebar receives
        // anything. Any send failure is logged inside NotifyToSidebarAsync.
        NotifyUpdateHealthStatus(e.Health, e.ErrorCode, e.Message);
    }

    /// <summary>
    /// 处理监听到课堂状态发生变化
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnClassroomTimeout(object? sender, AiClassroomTimeoutEventArgs e)
    {
        if (!_deviceService.IsAdaptedDevice)
            return;
        // Only a timeout that reached the maximum duration tells the sidebar to stop; other
        // timeout events are ignored.
        if (e.ReachMaximumDuration)
        {
            // Sends the timeout message id with no payload, which selects the argument-less
            // NotifyAsync overload.
            NotifyRecordingTimeoutToExit();
        }
    }

    /// <summary>
    /// 通知侧边栏环境定义发生变化
    /// </summary>
    /// <param name="health"></param>
    /// <param name="errorCode"></param>
    /// <param name="message"></param>
    private void NotifyUpdateHealthStatus(bool health, int errorCode, string message) =>
        NotifyToSidebarAsync(UpdateHealthStatusMessageId, new SidebarEnvironmentHealthInfo
        {
            Health = health,
            Message = message,
            ErrorCode = errorCode
        }).ConfigureAwait(false);

    /// <summary>
    /// 通知侧边栏停止录制
    /// </summary>
    private void NotifyRecordingTimeoutToExit() =>
        NotifyToSidebarAsync(RecordingTimeoutMessageId, null).ConfigureAwait(false);

    /// <summary>
    /// 处理开始录制请求
    /// </summary>
    /// <param name="argument"></param>
    /// <returns></returns>
    private async Task<IpcResponseMessage<SidebarClassStartResult>> OnStartRecordAsync(SidebarStartRecordArgument argument)
    {
        // The returned reporter task is not awaited, so logging runs alongside the start flow.
        EsReporter.ReportFlowInfoAsync("IPC", "服务进程接收到“开始录制的请求”", new { argument.UserId });

        // School binding is checked first. Without it, the request fails before any service or
        // device probing, and the hint window is shown on the service machine.
        var hasBoundIotInfo = await _environmentService.HasBoundIotInfoAsync();
        if (!hasBoundIotInfo)
        {
            ShowSchoolBindingHintWindow();
            EsReporter.ReportFlowInfoAsync("IPC", "开始录制时，服务进程环境信息检测结果为: 未绑定学校信息");
            // EnvironmentalState is sent as the enum's integer value, here Unavailable. Every
            // start response except the token failure carries this state field.
            return new IpcResponseMessage<SidebarClassStartResult>
            {
                Success = false,
                Message = "未绑定学校信息",
                ErrorCode = ErrorCodes.UnassociatedSchool,
                Data = new SidebarClassStartResult
                {
                    EnvironmentalState = (int)EnvironmentAvailabilityType.Unavailable
                }
            };
        }

        // Timing starts after the binding check, so the logged duration covers environment
        // probing, the token check and the classroom start.
        var stopwatch = Stopwatch.StartNew();
        var availabilityInfo = await _environmentService.GetAvailableServicesAsync();
        var mediaDeviceInfoList = await _deviceService.GetLocalMediaDeviceListAsync();
        // Flagship devices skip the DF binding lookup and always pass false; other devices pass
        // their current HasDf16Bound value.
        var df16BindingResult = !_deviceService.IsFlagshipDevice && _deviceService.GetDFDeviceBindingInfo().HasDf16Bound;
        // Combines service availability, local media devices and DF16 binding into one standard
        // verdict. Only Unavailable stops the start; any other state continues and is echoed back
        // in the response.
        var environmentalAvailabilityInfo = _environmentService.GetStandardEnvironmentalAvailability(
            availabilityInfo, mediaDeviceInfoList, df16BindingResult);

        EsReporter.ReportFlowInfoAsync("IPC", "开始录制时，服务进程环境信息检测结果为:", environmentalAvailabilityInfo);
        if (environmentalAvailabilityInfo.EnvironmentalState == EnvironmentAvailabilityType.Unavailable)
        {
            // Rejects with the verdict's own message and error code rather than a fixed one.
            return new IpcResponseMessage<SidebarClassStartResult>
            {
                Success = false,
                Message = environmentalAvailabilityInfo.Message,
                ErrorCode = environmentalAvailabilityInfo.ErrorCode,
                Data = new SidebarClassStartResult
                {
                    EnvironmentalState = (int)environmentalAvailabilityInfo.EnvironmentalState
                }
            };
        }
        // The token is checked only after the environment passes. argument.UserId is used only for
        // the log line above; the user id given to the reporter comes from the account the token
        // resolves to.
        var tokenResponse = await _accountService.GetAccountInfoByTokenAsync(argument.Token);
        // A failed response and a successful one without data are both treated as an invalid
        // token.
        if (!tokenResponse.Success || tokenResponse.Data is null)
        {
            // 原则上环境信息通过后，token不应该会异常，保险起见加个验证
            EsReporter.ReportExceptionAsync(["Account", "Login", "Token"], "校验Token失败", tokenResponse);
            // This is the only start response without a Data object, so the sidebar receives null
            // for it.
            return new IpcResponseMessage<SidebarClassStartResult>
            {
                Success = false,
                Message = "获取账户信息失败",
                ErrorCode = ErrorCodes.TokenInvalid
            };
        }
        var accountInfo = tokenResponse.Data;
        // Tags subsequent reports with this user before the classroom starts; OnStopRecordAsync
        // clears the id again.
        EsReporter.UpdateUserId(accountInfo.UserId);
        // The availabilityInfo from the probe above is passed on, so the classroom starts with the
        // same service list the verdict was built from.
        var flowExecutionResult = await _classroomService.StartAsync(availabilityInfo, accountInfo);
        // Content may be null when the start fails. Every field built from it below then falls
        // back to null or 0, while Success, Message and ErrorCode always mirror the flow result.
        var classroomInfo = flowExecutionResult.Content;
        // StartUtcTime is the raw start time in milliseconds. StartTime adds the service machine's
        // current UTC offset: a start of 1,000,000 ms on a UTC+8 machine gives 1,000,000 +
        // 28,800,000 = 29,800,000. StrategyEventId maps the strategy type through ConvertFrom, so
        // an unmapped type yields null.
        var response = new IpcResponseMessage<SidebarClassStartResult>
        {
            Success = flowExecutionResult.Success,
            Message = flowExecutionResult.Message,
            ErrorCode = flowExecutionResult.ErrorCode,
            Data = new SidebarClassStartResult
            {
                ClassId = classroomInfo?.ClassId,
                MaxDuration = classroomInfo?.MaxDuration ?? 0,
                EnvironmentalState = (int)environmentalAvailabilityInfo.EnvironmentalState,
                StrategyEventId = classroomInfo == null ? null : ConvertFrom(classroomInfo.StrategyType),
                StartUtcTime = flowExecutionResult.Content?.StartTime ?? 0,
                StartTime = classroomInfo == null
                    ? 0
                    : classroomInfo.StartTime + (long)DateTimeOffset.Now.Offset.TotalMilliseconds
            }
        };

        // The X format logs the error code in hexadecimal; the elapsed time is in milliseconds.
        EsReporter.ReportFlowInfoAsync("IPC", $"服务端IPC请求的响应结果 {response.ErrorCode:X}，总计耗时:{stopwatch.ElapsedMilliseconds}", response);
        return response;
    }

    /// <summary>
    /// 处理结束录制请求
    /// </summary>
    /// <returns></returns>
    private async Task<IpcResponseMessage<SidebarClassEndStatisticsData>> OnStopRecordAsync()
    {
        EsReporter.ReportFlowInfoAsync("IPC", "服务进程接收到“停止录制的请求”");

        var stopwatch = Stopwatch.StartNew();
        // Stop needs no payload, and whatever the classroom service reports is passed straight
        // through.
        var flowExecutionResult = await _classroomService.StopAsync();
        // IsNewUser falls back to false and AlgorithmData to null when Content is null.
        // TheMinimumRequiredTimeOfReportGenerated is not set, so it keeps its default of 60.
        var response = new IpcResponseMessage<SidebarClassEndStatisticsData>
        {
            Success = flowExecutionResult.Success,
            Message = flowExecutionResult.Message,
            ErrorCode = flowExecutionResult.ErrorCode,
            Data = new SidebarClassEndStatisticsData
            {
                IsNewUser = flowExecutionResult.Content?.IsNewUser ?? false,
                AlgorithmData = flowExecutionResult.Content?.AlgorithmData
            }
        };

        // Logged before the reporter ids are cleared, so this final line is still tagged with the
        // session's user and class id.
        EsReporter.ReportFlowInfoAsync("IPC", $"服务端IPC请求的响应结果 {response.ErrorCode:X}，总计耗时:{stopwatch.ElapsedMilliseconds}", response);
        // Both ids are cleared regardless of the stop result, including when the stop failed.
        EsReporter.UpdateUserId(null);
        EsReporter.UpdateClassId(null);
        return response;
    }

    /// <summary>
    /// 处理获取课堂实况数据的请求
    /// </summary>
    /// <returns></returns>
    private Task<IpcResponseMessage<AiClassroomAlgorithmData>> OnGetAlgorithmDataAsync()
    {
        // Data stays null unless a class is recording; null selects the failure response below.
        AiClassroomAlgorithmData? data = null;
        if (_classroomService.HasRecordingClass)
        {
            // Only the start time is used, and both out values are discarded. If the info is null,
            // the start time is 0 and the elapsed value below is measured from the Unix epoch.
            var startTime = _classroomService.GetClassroomInfo(out _, out _)?.StartTime ?? 0;
            // Elapsed whole seconds since the start, using integer division: a start 10,500 ms ago
            // gives 10.
            var duration = (DateTimeOffset.Now.ToUnixTimeMilliseconds() - startTime) / 1000;
            // Two seconds or less is reported as 0. With the 10 above, all three fields receive
            // 10.
            var speechRateAndTotalTime = duration > 2 ? duration : 0;
            data = new AiClassroomAlgorithmData
            {
                SpeechRate = speechRateAndTotalTime,
                SpeechWordCount = speechRateAndTotalTime,
                SpeechTotalTime = speechRateAndTotalTime,
            };
        }

        if (data != null)
        {
            // The handler is synchronous, so results are wrapped with Task.FromResult.
            return Task.FromResult(new IpcResponseMessage<AiClassroomAlgorithmData>
            {
                Success = true,
                Data = data
            });
        }

        // ErrorCode -1 together with the message tells the caller that no recording is active.
        return Task.FromResult(new IpcResponseMessage<AiClassroomAlgorithmData>()
        {
            Success = false, ErrorCode = -1, Message = "未开启录制，无法获取算法信息",
        });
    }

    /// <summary>
    /// 处理获取本地缓存的容灾数据的请求
    /// </summary>
    /// <returns></returns>
    private Task<IpcResponseMessage<DisasterRecoverySaveInfo>> OnGetDisasterRecoverySaveInfoAsync()
    {
        EsReporter.ReportFlowInfoAsync("IPC", "接收到调用方检测容灾信息的请求");

        // A missing save, or one the classroom service judges invalid, produces a failure. Even an
        // invalid save is still returned in Data.
        var save = _classroomService.GetRecoverySaveInfo();
        if (save == null || !_classroomService.IsValidRecoverySaveInfo(save))
        {
            EsReporter.ReportFlowInfoAsync("Recovery", "当前没有有效且可恢复的容灾信息", save);
            return Task.FromResult(new IpcResponseMessage<DisasterRecoverySaveInfo>
            {
                Success = false,
                Data = save,
                Message = "当前没有有效且可恢复的容灾信息"
            });
        }

        EsReporter.ReportFlowInfoAsync("Recovery", "当前存在有效且可恢复的容灾信息", save);

        // A valid save while a class is still recording is reported as recoverable, with the save
        // in Data.
        if (_classroomService.HasRecordingClass)
            return Task.FromResult(new IpcResponseMessage<DisasterRecoverySaveInfo>
            {
                Success = true, Data = save
            });

        // Reached when a save is valid but no class is recording, which the log treats as both
        // sides having restarted, so the saved classroom is ended.
        EsReporter.ReportFlowInfoAsync("Recovery", "课堂反馈客户端和宿主应用（如侧边栏）都已经异常重启，强制结束课堂录制。");
        // The stop task is not awaited; the failure reply below is sent at once while the recovery
        // classroom is being ended.
        _classroomService.StopRecoveryClassroomAsync(save);
        return Task.FromResult(new IpcResponseMessage<DisasterRecoverySaveInfo>
        {
            Success = false,
            Message = "当前没有需要恢复录制的课堂"
        });
    }

    /// <summary>
    /// 处理检测环境依赖情况的请求
    /// </summary>
    private async Task<IpcResponseMessage<int>> OnCheckEnvironmentAvailabilityAsync(SidebarCheckEnvironmentInfoArgument argument)
    {
        EsReporter.ReportFlowInfoAsync("IPC", "服务进程接收到“获取环境可用性的请求”", argument);
        // 设备SN可能会在运行中更新，所以运行时替换
        if (!string.IsNullOrWhiteSpace(argument.MachineSn))
        {
            // A non-blank SN from the request replaces the device service's SN before the check,
            // so this lookup and later ones use it. A null or blank SN keeps the previous value.
            _deviceService.MachineSn = argument.MachineSn;
        }

        // This check first confirms the DF16 binding info, unlike the start path, which checks the
        // school binding separately.
        var envInfo = await _environmentService.GetEnvironmentalAvailabilityAsync(confirmValidityOfDeviceBindingInfo: true);
        EsReporter.ReportFlowInfoAsync("IPC", "服务进程环境信息检测结果为:", envInfo);
        // Fields are mapped differently here from the other responses: ErrorCode carries the
        // EnvironmentAvailabilityType as an integer, Data carries the environment's error code,
        // and Success is false only for Unavailable.
        return new IpcResponseMessage<int>
        {
            ErrorCode = (int)envInfo.EnvironmentalState,
            Success = envInfo.EnvironmentalState != EnvironmentAvailabilityType.Unavailable,
            Data = envInfo.ErrorCode,
            Message = envInfo.Message
        };
    }

    /// <summary>
    /// 通知侧边栏
    /// </summary>
    /// <param name="messageId"></param>
    /// <param name="argument"></param>
    private async Task NotifyToSidebarAsync(string messageId, object? argument)
    {
        try
        {
            // Connects to the sidebar endpoint for each notice. Any connection or send exception
            // is caught and logged, so the fire-and-forget callers never observe it.
            var clientProxy = await _ipcProvider.GetAndConnectClientAsync(SidebarIpcEndpointName);

            // A null argument selects the payload-less overload, as used by the timeout notice.
            if (argument != null)
            {
                await clientProxy.NotifyAsync(messageId, argument);
            }
            else
            {
                await clientProxy.NotifyAsync(messageId);
            }
        }
        catch (Exception  e)
        {
            Log.Error("[IPC] 通知侧边栏出现异常", e);
        }
    }

    /// <summary>
    /// Reports only whether a DF16 device is bound, with Success always true. Unlike the start
    /// path, flagship devices are not excluded here.
    /// </summary>
    private Task<IpcResponseMessage<DeviceActivationInfoData>> OnGetDeviceActivationInfoAsync()
    {
        var response = new IpcResponseMessage<DeviceActivationInfoData>
        {
            Success = true,
            Data = new DeviceActivationInfoData()
            {
                HasDF16Bound = _deviceService.GetDFDeviceBindingInfo().HasDf16Bound,
            }
        };
        EsReporter.ReportFlowInfoAsync("IPC", $"服务端获取设备激活数据的结果信息", response);
        return Task.FromResult(response);
    }

    /// <summary>
    /// Posts the window work to the UI thread without waiting, so the start request goes on and
    /// returns its failure right away.
    /// </summary>
    private void ShowSchoolBindingHintWindow() =>
        Avalonia.App.UIThreadInvokeAsync(() =>
        {
            // An open window is reused; a new one is created only when none exists or the last one
            // was closed. Repeated failed starts therefore bring one window to the front rather
            // than opening many.
            if (_schoolBindingHintWindow is null || _schoolBindingHintWindow.IsClosed)
                _schoolBindingHintWindow = new SchoolBindingHintWindow();
            _schoolBindingHintWindow.Show();
            // Activate follows Show so that a reused window that is already open is brought to the
            // foreground as well.
            _schoolBindingHintWindow.Activate();
        });


    /// <summary>
    /// 将策略类型转换为开启课堂的策略id
    /// </summary>
    internal static string? ConvertFrom(AiStrategyType type) => type switch
    {
        AiStrategyType.DF15 => "pc_start_edgebox",
        AiStrategyType.DF16 => "pc_start_edgebox_df16",
        AiStrategyType.Flux => "pc_start_local",
        _ => null
    };

    #region 快速交互数据结构定义

    /// <summary>
    /// 侧边栏获取环境依赖可用性IPC请求数据结构
    /// </summary>
    [IpcDataContract]
    public class SidebarCheckEnvironmentInfoArgument
    {
        /// <summary>
        /// 获取或设置设备SN
        /// </summary>
        [JsonProperty("machineSN"), JsonPropertyName("machineSN")]
        public string? MachineSn { get; set; }
    }

    /// <summary>
    /// 侧边栏环境依赖健康定义IPC数据结构
    /// </summary>
    [IpcDataContract]
    public class SidebarEnvironmentHealthInfo
    {
        /// <summary>
        /// 获取或设置环境依赖是否健康
        /// </summary>
        [JsonProperty("health"), JsonPropertyName("health")]
        public bool Health { get; set; }

        /// <summary>
        /// 获取或设置错误代码
        /// </summary>
        [JsonProperty("errorCode"), JsonPropertyName("errorCode")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// 获取或设置相关消息
        /// </summary>
        [JsonProperty("message"), JsonPropertyName("message")]
        public string? Message { get; set; }
    }
    
    /// <summary>
    /// 侧边栏请求开始录制的请求数据结构
    /// </summary>
    [IpcDataContract]
    public class SidebarStartRecordArgument
    {
        /// <summary>
        /// 获取或设置令牌token
        /// </summary>
        [JsonProperty("token"), JsonPropertyName("token")]
        public string? Token { get; set; }

        /// <summary>
        /// 获取或设置调用方的账户唯一标识
        /// </summary>
        [JsonProperty("userId"), JsonPropertyName("userId")]
        public string? UserId { get; set; }
    }

    /// <summary>
    /// 侧边栏请求停止录制返回的IPC响应结果数据结构
    /// </summary>
    [IpcDataContract]
    public class SidebarClassEndStatisticsData
    {
        /// <summary>
        /// 是否为新用户，影响报告生成的不同
        /// </summary>
        [JsonProperty("isNewUser"), JsonPropertyName("isNewUser")]
        public bool IsNewUser { get; set; }

        /// <summary>
        /// 课堂算法数据
        /// </summary>
        [JsonProperty("algorithmData"), JsonPropertyName("algorithmData")]
        public AiClassroomAlgorithmData? AlgorithmData { get; set; }

        /// <summary>
        /// 完成报告生成所需要的最小时长
        /// </summary>
        [JsonProperty("theMinimumRequiredTimeOfReportGenerated"), JsonPropertyName("theMinimumRequiredTimeOfReportGenerated")]
        public int TheMinimumRequiredTimeOfReportGenerated { get; set; } = 60;
    }

    /// <summary>
    /// 侧边栏请求开始录制返回的IPC响应结果数据结构
    /// </summary>
    [IpcDataContract]
    public class SidebarClassStartResult
    {

        /// <summary>
        /// 课堂id
        /// </summary>
        [JsonProperty("classId"), JsonPropertyName("classId")]
        public string? ClassId { get; set; }
        
        /// <summary>
        /// 开启课堂的策略id
        /// </summary>
        [JsonProperty("strategyEventId"), JsonPropertyName("strategyEventId")]
        public string? StrategyEventId { get; set; }
        
        /// <summary>
        /// 开启课堂时的环境状态
        /// </summary>
        [JsonProperty("environmentalState"), JsonPropertyName("environmentalState")]
        public int EnvironmentalState { get; set; }

        /// <summary>
        /// 获取或设置课堂最大持续时长，单位：秒
        /// </summary>
        [JsonProperty("maxDuration"), JsonPropertyName("maxDuration")]
        public int MaxDuration { get; set; }

        /// <summary>
        /// 获取或设置课堂开始时间戳，单位：毫秒
        /// 将时间处理为调用者设备的本地时间
        /// </summary>
        [JsonProperty("startTime"), JsonPropertyName("startTime")]
        public long StartTime { get; set; }

        /// <summary>
        /// 获取或设置课堂开始UTC时间戳，单位：毫秒
        /// </summary>
        [JsonProperty("startUtcTime"), JsonPropertyName("startUtcTime")]
        public long StartUtcTime { get; set; }
    }

    /// <summary>
    /// 设备数据定义IPC数据结构
    /// </summary>
    [IpcDataContract]
    public class DeviceActivationInfoData
    {
        /// <summary>
        /// 是否有绑定DF16的设备
        /// </summary>
        [JsonProperty("hasDF16Bound"), JsonPropertyName("hasDF16Bound")]
        public bool HasDF16Bound { get; set; }
    }
    
    /// <summary>
    /// IPC响应结果数据结构
    /// </summary>
    [IpcDataContract]
    public class IpcResponseMessage
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        [JsonProperty("success"), JsonPropertyName("success")]
        public bool Success { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("errorCode"), JsonPropertyName("errorCode")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// 附加消息
        /// </summary>
        [JsonProperty("message"), JsonPropertyName("message")]
        public string? Message { get; set; }
    }

    /// <summary>
    /// 带数据的IPC响应结果数据结构
    /// </summary>
    [IpcDataContract]
    public class IpcResponseMessage<TContent> : IpcResponseMessage
    {
        /// <summary>
        /// 响应数据
        /// </summary>
        [JsonProperty("data"), JsonPropertyName("data")]
        public TContent? Data { get; set; }
    }

    #endregion

    /// <summary>
    /// 教室绑定校验提示框
    /// </summary>
    private SchoolBindingHintWindow? _schoolBindingHintWindow;
}
