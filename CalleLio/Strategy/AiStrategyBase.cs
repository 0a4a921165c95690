/*
 * Manages one AI classroom session's timers, service handles and health state, as a base for
 * concrete strategies. Initialize stores the config and resolves services. A subclass then calls
 * ExtraFlowOnInitializeAsync at class start, which arms three one-shot timers (max duration, time
 * prompt, health check) and creates the behaviour data manager. At class end it calls
 * ExtraFlowOnExitAsync, which stops the timers and flushes behaviour data. Timer handlers run on
 * thread-pool threads, read IsRunning, StartTime, MaxDuration and Uid as set by subclasses, and
 * report through the ClassroomTimeout and HealthChanged events, while Dispose releases what this
 * class owns once.
 */
using System.Timers;
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Account;
using CalleLio.Behaviour;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom.Models;
using CalleLio.Configuration;
using CalleLio.Garvifen;
using CalleLio.Device;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy.Models;
using CalleLio.Utils;
using Timer = System.Timers.Timer;

namespace CalleLio.Strategy;

/// <summary>
/// 表示AI课堂策略类的基类（用来管理课堂开始到课堂结束期间的AI流程）
/// </summary>
internal abstract class AiStrategyBase : IAiStrategy
{
    #region 结束时的时间提示服务相关

    /// <summary>
    /// 临近结束时的时间提示服务的计时器
    /// </summary>
    private Timer? _timePromptTimer;

    /// <summary>
    /// 达到课堂最大时长时的退出定时器
    /// </summary>
    private Timer? _maxDurationTimer;

    /// <summary>
    /// 定期健康检测的计时器
    /// </summary>
    private Timer? _checkHealthTimer;

    #endregion

    #region 服务状态

    /// <summary>
    /// 获取或私有设置 AI 课堂服务健康状态。
    /// <para>该属性指示当前服务是否处于健康状态。如果服务健康，则属性值为 true；否则为 false。</para>
    /// <para>此健康状态由定期的健康检测更新。</para>
    /// </summary>
    /// <remarks>
    /// 外部代码可以访问它来获取服务的健康信息，但无法直接修改。
    /// </remarks>
    public bool IsHealth { get; private set; } = true;

    #endregion

    /// <summary>
    /// 执行健康检测的间隔毫秒数
    /// </summary>
    protected const double HealthCheckInterval = 10000; // 10秒

    /// <summary>
    /// The provider is kept for the object's lifetime because services are resolved later in
    /// ServicesInitialize, and subclasses also read it, for example to get the configuration
    /// service.
    /// </summary>
    protected AiStrategyBase(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// 获取课堂算法策略的类型
    /// </summary>
    public abstract AiStrategyType StrategyType { get; }

    /// <inheritdoc />
    public bool Initialized { get; private set; }

    /// <inheritdoc />
    public string? Uid { get; protected set; }

    /// <inheritdoc />
    public int MaxDuration { get; protected set; }

    /// <inheritdoc />
    public long StartTime { get; protected set; }

    /// <inheritdoc />
    public bool IsRunning { get; protected set; }

    /// <inheritdoc />
    public bool IsDisposed { get; private set; }

    /// <inheritdoc />
    public event EventHandler<AiClassroomHealthChangedEventArgs>? HealthChanged;

    /// <inheritdoc />
    public event EventHandler<AiClassroomTimeoutEventArgs>? ClassroomTimeout;

    /// <summary>
    /// 获取Garvifen账户信息
    /// </summary>
    public AccountInfo? Account => StrategyConfig?.AccountInfo;

    /// <inheritdoc />
    public ServiceEndPoint? GarvifenServer => StrategyConfig?.GarvifenServer;

    /// <inheritdoc />
    public ServiceEndPoint? MediaProxyServer => StrategyConfig?.MediaProxyServer;

    /// <summary>
    /// 获取或设置AI策略的配置信息
    /// </summary>
    protected AiStrategyConfig? StrategyConfig { get; private set; }

    /// <summary>
    /// 获取或设置课堂行为数据管理器
    /// </summary>
    protected BehaviourDataManager? BehaviourDataManager { get; private set; }

    /// <summary>
    /// 获取策略管理的服务提供商（依赖注入容器）
    /// </summary>
    protected IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// 获取或设置 Garvifen 本地服务
    /// </summary>
    protected IGarvifenLocalService? GarvifenHttpService { get; private set; }

    /// <summary>
    /// 获取或设置 Garvifen 云服务
    /// </summary>
    protected IGarvifenCloudService? CloudService { get; private set; }

    /// <summary>
    /// 获取或设置设备管理器
    /// </summary>
    protected IDeviceService? DeviceService { get; private set; }

    /// <summary>
    /// 服务发现服务
    /// </summary>
    protected IServiceDiscoveryManager? ServiceDiscoveryManager { get; private set; }

    /// <inheritdoc />
    public void Initialize(AiStrategyConfig aiStrategyConfig)
    {
        // Stored before services are resolved because Account, GarvifenServer and MediaProxyServer
        // read through StrategyConfig. Initialized is set only after ServicesInitialize returns,
        // so if GetRequiredService throws for a missing registration, the guards in
        // ExtraFlowOnInitializeAsync and CheckClassroomHealthAsync still treat the strategy as
        // uninitialized.
        StrategyConfig = aiStrategyConfig;

        // 初始化所有服务
        ServicesInitialize(aiStrategyConfig);

        // 标记服务状态为已初始化
        Initialized = true;
    }

    /// <summary>
    /// 服务初始化（初始化和新建所有服务实例）
    /// </summary>
    /// <param name="aiStrategyConfig">策略的配置信息实体</param>
    protected virtual void ServicesInitialize(AiStrategyConfig aiStrategyConfig)
    {
        // 实例化状态服务
        var webServiceConfiguration = WebServiceConfigurationBuilder.Build(
            ServiceProvider,
            aiStrategyConfig.GetServerHostUrl()
        );

        // The local service is built from the config's server host URL and owned by this class,
        // which disposes it in InnerDispose; the three services below come from the container and
        // are not disposed here.
        GarvifenHttpService = new GarvifenLocalService(webServiceConfiguration);
        DeviceService = ServiceProvider.GetRequiredService<IDeviceService>();
        CloudService = ServiceProvider.GetRequiredService<IGarvifenCloudService>();
        ServiceDiscoveryManager = ServiceProvider.GetRequiredService<IServiceDiscoveryManager>();
    }

    /// <inheritdoc />
    public virtual void EnqueueBehaviourAnalysisData(ClassroomBehaviourAnalysisData behaviourAnalysisData)
    {
        // Data that arrives before start or after stop is dropped. BehaviourDataManager also stays
        // null until ExtraFlowOnInitializeAsync has run, so the null-conditional call ignores data
        // in that gap as well.
        if (!IsRunning) return;

        BehaviourDataManager?.EnqueueBehaviourAnalysisData(behaviourAnalysisData);
    }

    /// <summary>
    /// Lifecycle steps each concrete strategy implements; StopAsync additionally returns an
    /// AiClassroomAlgorithmData result.
    /// </summary>
    public abstract Task<FlowExecutionResult> CreateAsync();

    public abstract Task<FlowExecutionResult> StartAsync();

    public abstract Task<FlowExecutionResult<AiClassroomAlgorithmData>> StopAsync();

    /// <summary>
    /// 课堂初始化时额外执行的流程
    /// </summary>
    /// <param name="maxDuration">课堂的最长时间（点击开始按钮时通过Action传递的参数）</param>
    /// <param name="virtualClassUid">实体课堂号</param>
    /// <returns>是否完成课堂初始化时的流程</returns>
    protected virtual Task ExtraFlowOnInitializeAsync(int maxDuration, string virtualClassUid)
    {
        Log.Message("[Strategy] 初始化额外服务");

        // Without config or local service, no timers or behaviour manager are created; the failure
        // is only reported, and the returned task still completes normally.
        if (!Initialized || StrategyConfig == null || GarvifenHttpService == null)
        {
            EsReporter.ReportExceptionAsync(["Strategy", "NoInitialized"], "初始化额外服务失败，策略没有初始化。");
            return Task.CompletedTask;
        }

        // 初始化最大时长、时间提示和健康检测的计划任务
        double maxDurationInterval = TimeSpan.FromMinutes(maxDuration).TotalMilliseconds;

        // maxDuration is in minutes: 45 gives 2,700,000 ms. A zero or negative value leaves no
        // max-duration timer, because ResetTimer returns before creating one.
        ResetTimer(ref _maxDurationTimer, maxDurationInterval, MaxDurationTimerOnElapsed);

        // TriggerTime (minutes) sets only the first time-prompt firing; every later firing uses
        // DelayTime, set in TimePromptTimerOnElapsed.
        double timePromptInterval = TimeSpan.FromMinutes(StrategyConfig.TimePromptConfiguration.TriggerTime).TotalMilliseconds;

        ResetTimer(ref _timePromptTimer, timePromptInterval, TimePromptTimerOnElapsed);

        // 健康检测相关
        ResetTimer(ref _checkHealthTimer, HealthCheckInterval, CheckRecordHealthTimerOnElapsed);

        // 实例化行为数据管理器
        BehaviourDataManager = new BehaviourDataManager(virtualClassUid, GarvifenHttpService);

        // 获取是否为新用户数据
        Task.Run(async () =>
        {
            // Runs detached from the returned task so the cloud lookup does not delay class start;
            // if IsNewUser is still null at exit, ExtraFlowOnExitAsync asks again.
            if (CloudService == null || Account == null) return;

            Account.IsNewUser = await CloudService.CheckIsNewUserAsync(Account.Token);
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// 课堂结束时额外执行的流程
    /// </summary>
    /// <returns>是否完成课堂结束时的流程</returns>
    protected virtual async Task ExtraFlowOnExitAsync()
    {
        // Timers are stopped before the behaviour data flush, so no timeout or health event fires
        // while exit data is being uploaded.
        Log.Message("[Strategy] 执行结束时额外的流程");

        // 停止计时器
        StopTimer();

        // 行为数据相关
        if (BehaviourDataManager != null)
        {
            Log.Message("[埋点] 开始执行退出前的埋点和业务数据的上报流程");

            try
            {
                // WaitAsync bounds only the wait: after DateTimeHelper.MinTimeOut it throws
                // TimeoutException, which the catch below logs, and the exit flow continues to the
                // new-user check.
                await BehaviourDataManager.UpdateBehaviourInfoBeforeExit().WaitAsync(DateTimeHelper.MinTimeOut);

                Log.Message("[埋点] 已完成退出前的埋点和业务数据的上报流程");
            }
            catch (Exception e)
            {
                Log.Error("[埋点] 退出前上报埋点和业务数据时发生异常", e);
            }
        }

        // 尚未获取到时，再次获取是否为新用户数据
        if (Account is { IsNewUser: null } && CloudService != null)
        {
            // Awaited here, unlike at start, so the exit flow finishes only after this lookup
            // returns.
            Account.IsNewUser = await CloudService.CheckIsNewUserAsync(Account.Token);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Repeat calls are no-ops; IsDisposed is set only after InnerDispose has finished.
        if (IsDisposed) return;

        InnerDispose();

        IsDisposed = true;
    }

    /// <summary>
    /// 执行释放方法的具体实现
    /// </summary>
    protected virtual void InnerDispose()
    {
        // Timers are stopped before disposal so no handler starts while the fields are being
        // cleared.
        StopTimer();

        _timePromptTimer?.Dispose();
        // Each field is set to null so later code sees no timer; the health handler, for one,
        // checks _checkHealthTimer for null before re-enabling it.
        _timePromptTimer = null;

        _maxDurationTimer?.Dispose();
        _maxDurationTimer = null;

        _checkHealthTimer?.Dispose();
        _checkHealthTimer = null;

        // Only objects this class created are disposed; DeviceService, CloudService and
        // ServiceDiscoveryManager come from the container and are left alone.
        GarvifenHttpService?.Dispose();
        GarvifenHttpService = null;

        BehaviourDataManager?.Dispose();
        BehaviourDataManager = null;
    }

    /// <summary>
    /// 重置或创建指定定时器，并设置其间隔、事件处理程序及自动重置行为。
    /// </summary>
    /// <param name="timer">引用现有的<see cref="Timer"/>实例，用于创建或重置；此参数通过引用传递，允许在方法内修改外部实例。</param>
    /// <param name="interval">定时器的间隔时间（以毫秒为单位），必须大于0，否则定时器不会启动。</param>
    /// <param name="elapsedHandler">与<see cref="Timer.Elapsed"/>事件关联的事件处理程序，用于执行定时触发的操作。</param>
    /// <param name="autoReset">指示是否自动重置定时器。若为<see langword="true"/>，定时器将自动重启；否则仅触发一次。</param>
    protected void ResetTimer(ref Timer? timer, double interval, ElapsedEventHandler elapsedHandler, bool autoReset = false)
    {
        try
        {
            // The old timer is stopped and disposed before any replacement, so resetting twice
            // never leaves two timers firing the same handler.
            timer?.Stop();
            timer?.Dispose();

            // The Timer constructor throws ArgumentException for a non-positive interval, so the
            // method returns here with no running timer instead.
            if (interval <= 0)
            {
                return;
            }

            // autoReset defaults to false, so every timer this class creates fires once and its
            // handler decides whether to restart it.
            timer = new Timer(interval)
            {
                AutoReset = autoReset
            };
            
            timer.Elapsed += elapsedHandler;

            timer.Start();
        }
        catch (ObjectDisposedException)
        {
            // 无需处理被标记为Disposed后异步调用的Start/Stop方法
            // ignore
        }
    }

    /// <summary>
    /// 停止所有正在进行的计时器操作。
    /// </summary>
    protected void StopTimer()
    {
        // Only stops the timers; they stay allocated so ResetTimer or InnerDispose can dispose
        // them later.
        _timePromptTimer?.Stop();
        _maxDurationTimer?.Stop();
        _checkHealthTimer?.Stop();
    }

    /// <summary>
    /// 当时间提示计时器到期时执行的操作。
    /// <para>若课堂未运行或未初始化，则输出日志并跳过后续流程。
    /// 否则读取时间提示配置，计算从开课至今已逝去的时间，若未超过剩余时间则调用超时事件。
    /// 如果时间提示计时器存在，则重置其间隔为配置中的延迟时间并重新启动计时器。
    /// </para>
    /// </summary>
    /// <param name="sender">事件源，即触发事件的对象。</param>
    /// <param name="e">计时器到期事件的参数。</param>
    private void TimePromptTimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        // This check comes first, so a prompt that fires after the class stopped is skipped
        // without rescheduling, which ends the prompt chain.
        if (!IsRunning)
        {
            Log.Message("[Timer] 录制已结束，跳过时间提示。");
            return;
        }

        if (!Initialized || StrategyConfig == null)
        {
            Log.Message("[Timer] 策略未初始化，跳过时间提示。");
            return;
        }

        var configuration = StrategyConfig.TimePromptConfiguration;

        // Example: MaxDuration 45 and DelayTime 5 give remainTimeMs 2,400,000 (40 minutes). Once
        // more than 40 minutes have passed since StartTime (Unix milliseconds), the handler
        // returns without raising an event or restarting, so prompts stop.
        long elapsedMilliseconds = DateTimeOffset.Now.ToUnixTimeMilliseconds() - StartTime;
        double remainTimeMs = TimeSpan.FromMinutes(MaxDuration - configuration.DelayTime).TotalMilliseconds;

        if (elapsedMilliseconds > remainTimeMs) return;

        // ReachMaximumDuration false marks this as a reminder rather than the forced end raised by
        // the max-duration timer.
        ClassroomTimeout?.Invoke(sender, new AiClassroomTimeoutEventArgs
        {
            ClassId = Uid,
            StartTime = StartTime,
            MaxDuration = MaxDuration,
            ReachMaximumDuration = false,
            TimePromptConfiguration = configuration
        });

        // The timer is one-shot, so it is restarted by hand. After the first TriggerTime-based
        // firing the interval switches to DelayTime; with DelayTime 5, reminders repeat every 5
        // minutes until the elapsed check above ends them.
        if (_timePromptTimer != null)
        {
            double timePromptInterval = TimeSpan.FromMinutes(StrategyConfig.TimePromptConfiguration.DelayTime).TotalMilliseconds;

            _timePromptTimer.Interval = timePromptInterval;
            _timePromptTimer.Start();
        }
    }

    /// <summary>
    /// 当课堂最大时长计时器到期时执行的操作。
    /// <para>若计时器到期时课堂未运行，则输出日志并跳过。</para>
    /// <para>随后触发到达最大课堂时长的课堂超时事件。</para>
    /// </summary>
    /// <param name="sender">事件源，即触发事件的对象。</param>
    /// <param name="e">计时器到期事件的参数。</param>
    private void MaxDurationTimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        // The max-duration timer is one-shot and never restarted here, so this event is raised at
        // most once each time the timer is armed.
        if (!IsRunning)
        {
            Log.Message("[Timer] 录制已结束，跳过超时退出。");
            return;
        }

        // StrategyConfig is read null-conditionally, so the event is still raised, with a null
        // TimePromptConfiguration, when no config exists.
        ClassroomTimeout?.Invoke(sender, new AiClassroomTimeoutEventArgs
        {
            ClassId = Uid,
            StartTime = StartTime,
            MaxDuration = MaxDuration,
            ReachMaximumDuration = true,
            TimePromptConfiguration = StrategyConfig?.TimePromptConfiguration
        });
    }

    /// <summary>
    /// 检测录制健康性的异步定时器事件处理程序。
    /// </summary>
    /// <remarks>
    /// 此方法作为定时器事件的处理程序，定期检测录制的健康性，更新健康状态并通知健康状态变化。
    /// </remarks>
    private async void CheckRecordHealthTimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        // The handler is async void, so an exception from CheckClassroomHealthAsync is not caught
        // here.
        if (!IsRunning)
        {
            Log.Message("[Timer] 录制已结束，跳过健康检测。");
            return;
        }

        // The timer is one-shot, so it stays stopped while this await runs.
        var health = await CheckClassroomHealthAsync();

        // Only the healthy-to-unhealthy transition is reported: three unhealthy checks in a row
        // report once, and a recovery reports nothing.
        if (IsHealth && !health.Health)
        {
            EsReporter.ReportExceptionAsync(["Strategy", "Health", "GarvifenService"],
                $"检测后台课堂健康状态时，健康状态从健康变为异常({health.ErrorCode})：{health.Message}");
        }

        IsHealth = health.Health;

        // HealthChanged is raised after every check, not only on change, carrying the current
        // state, error code and message.
        HealthChanged?.Invoke(sender, new AiClassroomHealthChangedEventArgs(IsHealth, health.ErrorCode, health.Message));

        if (_checkHealthTimer != null && IsRunning)
        {
            // The timer is re-enabled only after the await finishes, so checks never overlap. They
            // are 10 s plus the time each check takes apart. A class that stopped meanwhile keeps
            // its timer stopped.
            _checkHealthTimer.Enabled = true;
        }
    }

    /// <summary>
    /// 检查课堂健康性的异步方法。
    /// <para>该方法首先检查系统是否已正确初始化，如果未初始化则返回包含错误信息的结果对象。
    /// 否则调用Garvifen HTTP服务的接口来获取课堂健康信息并返回。
    /// </para>
    /// </summary>
    /// <returns>一个任务，其结果是表示健康检查结果的GarvifenClassroomHealthInfo对象。</returns>
    protected virtual async Task<Garvifen.Models.GarvifenClassroomHealthInfo> CheckClassroomHealthAsync()
    {
        // Returns an unhealthy result instead of throwing, so the timer handler still raises
        // HealthChanged with AiStrategyNotInitialize.
        if (!Initialized || GarvifenHttpService == null || StrategyConfig == null)
        {
            return new Garvifen.Models.GarvifenClassroomHealthInfo
            {
                Health = false,
                Message = "策略未初始化",
                ErrorCode = ErrorCodes.AiStrategyNotInitialize
            };
        }

        // Subclasses may override this; the base version asks the local Garvifen service using the
        // class Uid and the test-class flag.
        return await GarvifenHttpService.CheckClassroomHealthAsync(Uid!, StrategyConfig.IsTestClass);
    }
}
