/*
 * Wires the launcher, login and classroom-recording UI commands to the device, environment,
 * classroom and event services, and drives the flow from environment check through login to
 * starting and stopping a recording. The constructor builds one MainViewModel shared by a
 * WindowProvider and a LoginUIProvider, plus a one-second timer. Initialize must then be called
 * once to assign the static UICommands handlers and subscribe to classroom events. Several
 * handlers chain through other UICommands entries, such as FreshQrCode or InvalidateQrCode, so
 * those are no-ops until Initialize has run. While recording, the timer ticks refresh the
 * recording window, and stopping halts it and returns to the launcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia.Controls;
using Sytazo.Net.WebServices.Account;
using CommunityToolkit.Mvvm.Input;
using FenvaRix.Account;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.IndependentRunner;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Friday;
using FenvaRix.Services.Providers;
using Sytazo.QOS.Live.Interfaces;
using CalleLio;
using CalleLio.Classroom;
using CalleLio.Classroom.Models;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Logging;

namespace FenvaRix.Services;

/// <summary>
/// 独立跑的业务逻辑服务
/// </summary>
internal class IndependentRunnerService : IDisposable
{
    #region 私有字段

    /// <summary>
    /// 是否已经初始化
    /// </summary>
    private bool _hasInitialized;

    /// <summary>
    /// One view-model tree is handed to both providers and reset on exit and when reactivated from
    /// another process, so all views read and write the same state.
    /// </summary>
    private readonly MainViewModel _mainViewModel = new();
    private readonly WindowProvider _windowProvider;
    private readonly LoginUIProvider _loginUiProvider;
    /// <summary>
    /// A System.Timers.Timer raises Elapsed on a pool thread; it is started only after a class
    /// starts successfully and stopped first thing when stopping.
    /// </summary>
    private readonly System.Timers.Timer _updateRecordingWindowDataTimer;

    private readonly IDeviceService _deviceService;
    private readonly IEventCollection _eventCollection;
    private readonly IAiClassroomService _classroomService;
    private readonly IEnvironmentService _environmentService;

    #endregion

    /// <summary>
    /// 初始化 <see cref="IndependentRunnerService"/> 的新实例
    /// </summary>
    public IndependentRunnerService(IDeviceService deviceService,
        IEventCollection eventCollection,
        IVelsatecAccountService accountService,
        IEnvironmentService environmentService,
        IAiClassroomService aiClassroomService,
        CalleLio.Platforms.Device.IPlatformImplMicrophonePeakService microphonePeakService)
    {
        _deviceService = deviceService;
        _eventCollection = eventCollection;
        _classroomService = aiClassroomService;
        _environmentService = environmentService;

        // Creating the timer does not start it, so no tick reaches OnTimeChanged before a
        // recording begins.
        _updateRecordingWindowDataTimer = new System.Timers.Timer(TimeSpan.FromSeconds(1));
        _updateRecordingWindowDataTimer.Elapsed += OnTimeChanged;

        // Reset runs before the providers receive the view model, so they start from cleared
        // state.
        _mainViewModel.Reset();
        _windowProvider = new WindowProvider(_mainViewModel, microphonePeakService);
        // 我们先不创建登录的UI，因为我们的登录方式是可变的，通过设备策略决定是扫码登录还是验证码登录
        _loginUiProvider = new LoginUIProvider(_windowProvider, _mainViewModel.LauncherViewModel, accountService, eventCollection);
        Log.Message("[服务初始化] [IndependentRunnerService] UI服务已加载");
    }

    /// <summary>
    /// 设备可用程度
    /// </summary>
    public bool IsUsable => !_deviceService.IsAdaptedDevice;

    /// <summary>
    /// 初始化当前跑联的业务逻辑服务
    /// </summary>
    public void Initialize()
    {
        // The flag makes repeated calls no-ops; without it the static commands would be replaced
        // and the classroom events subscribed twice, so each event would be handled twice.
        if (_hasInitialized) return;
        _hasInitialized = true;

        InitializeUiCommands();
    }

    /// <summary>
    /// 初始化UI命令
    /// </summary>
    private void InitializeUiCommands()
    {
        // UICommands is static, so these assignments replace any earlier ones, and callers use
        // ?.Execute, which silently skips a command that was never assigned.
        UICommands.SetLauncherWindowVisible = new RelayCommand<bool>(OnSetLauncherWindowVisible);
        UICommands.CheckingEnvironment = new AsyncRelayCommand<string>(OnCheckEnvironmentAsync);
        UICommands.UIActiveFormOtherProcess = new RelayCommand(OnUIActiveFormOtherProcess);
        UICommands.ExitAndClearAccount = new RelayCommand(OnExitAndClearAccount);

        UICommands.ShowLoginView = new AsyncRelayCommand(OnShowLoginViewAsync);
        // QR-code refresh and invalidation go straight to the login provider; the mode-switch
        // handlers below trigger them through these commands.
        UICommands.FreshQrCode = new AsyncRelayCommand(_loginUiProvider.LoadQrCodeAsync);
        UICommands.InvalidateQrCode = new RelayCommand(_loginUiProvider.StopWaitingLogin);
        UICommands.SwitchToQrCodeLoginMode = new RelayCommand(OnSwitchToQrCodeLoginMode);
        UICommands.SwitchToConventionalLoginMode = new RelayCommand(OnSwitchToConventionalLoginMode);
        UICommands.SwitchToPasswordLoginMode = new RelayCommand(OnSwitchToPasswordLoginMode);
        UICommands.LoginBySsoInfo = new AsyncRelayCommand<VelsatecUserInfo>(_loginUiProvider.OnLoginBySsoInfo);
        UICommands.LoginByPassword = new AsyncRelayCommand<PasswordLoginInfo>(_loginUiProvider.OnLoginByPassword);
        UICommands.ShowLogoutHint = new RelayCommand(OnShowLogoutHint);
        UICommands.Logout = new RelayCommand(_loginUiProvider.OnLogout);
        UICommands.RefreshCapture = new AsyncRelayCommand(_loginUiProvider.RefreshCaptureAsync);
        UICommands.RefreshValidateCode = new AsyncRelayCommand<RefreshValidateCodeInfo>(_loginUiProvider.RefreshValidateCodeAsync);
        UICommands.CheckVerificationCode = new AsyncRelayCommand<CheckVerificationCodeInfo>(_loginUiProvider.CheckVerificationCode);
        UICommands.ShowRegisterView = new RelayCommand(OnShowRegisterView);
        UICommands.ShowResetPasswordView = new RelayCommand(OnShowResetPasswordView);
        UICommands.RegisterAccount = new AsyncRelayCommand<RegisterInfo>(_loginUiProvider.RegisterAsync);

        UICommands.StartClassRecord = new AsyncRelayCommand<StartClassRecordCommandArgs>(OnStartClassRecordAsync);
        UICommands.ShowStopConfirmation = new RelayCommand(_windowProvider.ShowStopConfirmationWindow);
        UICommands.StopClassRecord = new AsyncRelayCommand<StopClassRecordCommandArgs>(OnStopClassRecordAsync);
        // These two commands only report a telemetry event and change no window.
        UICommands.ExtendedRecordClick = new RelayCommand(() => _eventCollection.ReportEvent(FridayEventIds.EndDelayClick));
        UICommands.ShowQrCodeHintClick = new RelayCommand(() => _eventCollection.ReportEvent(FridayEventIds.EndQrcodeClick));

        // The handlers stay subscribed for the life of the classroom service; Dispose does not
        // remove them.
        _classroomService.HealthChanged += ClassroomServiceOnHealthChanged;
        _classroomService.ClassroomTimeout += ClassroomServiceOnClassroomTimeout;
    }

    /// <summary>
    /// 检查当前环境状态
    /// </summary>
    private async Task OnCheckEnvironmentAsync(string? source)
    {
        if (!IsUsable)
        {
            Log.Error($"[IndependentRunnerService] 设备不可用，无法检查环境");
            return;
        }

        // Only this exact source string reports Recheck; the null source passed on reactivation
        // from another process reports nothing.
        if (source == "ClickRecheckButton")
            _eventCollection.ReportEvent(FridayEventIds.Recheck);

        _windowProvider.ShowLoadingView("设备正在检测中，请稍候...");
        // When no IoT binding exists, the code waits 500 ms, shows the unassociated-school view
        // and returns before any availability request is made.
        var isBindIot = await _environmentService.HasBoundIotInfoAsync();
        if (!isBindIot)
        {
            // 如果没绑定成功，等500ms后再提示用户
            await Task.Delay(500);
            _windowProvider.ShowEnvironmentExceptionView(ErrorCodes.UnassociatedSchool, "请先在希沃管家，完成关联学校后使用", true);
            return;
        }

        // The first request passes true and every retry passes false.
        var info = await _environmentService.GetEnvironmentalAvailabilityAsync(true);
        // The loop allows at most five retries, each 2 s apart, so up to six requests and about 10
        // s of waiting; after the fifth retry the last result is used without another check.
        // Example: unavailable, unavailable, then available means two retries and 4 s of delay
        // before the switch below runs.
        for (var i = 0; i < 5; i++)
        {
            if (info.EnvironmentalState == EnvironmentAvailabilityType.Available) break;
            Log.Message($"[IndependentRunnerService] 环境存在问题，{nameof(info.ErrorCode)}：{info.ErrorCode}，State：{info.EnvironmentalState}，重试第{i + 1}次");

            // 环境不可用时，等2000ms再请求检测一次，避免某些网络情况下检测不正确
            await Task.Delay(2000);
            info = await _environmentService.GetEnvironmentalAvailabilityAsync(false);
        }

        _windowProvider.HideLoadingView();

        // PartialAvailable shows the exception view with false and Unavailable with true, so the flag tells
        // the view whether the failure blocks use. Any other state leaves only the loading view
        // hidden.
        switch (info.EnvironmentalState)
        {
            case EnvironmentAvailabilityType.PartialAvailable:
                _windowProvider.ShowEnvironmentExceptionView(info.ErrorCode, info.Message, false);
                break;
            case EnvironmentAvailabilityType.Unavailable:
                _windowProvider.ShowEnvironmentExceptionView(info.ErrorCode, info.Message, true);
                break;
            case EnvironmentAvailabilityType.Available:
                _windowProvider.ShowEnvironmentReadinessView();
                break;
        }
    }

    /// <summary>
    /// 显示登录视图
    /// </summary>
    private async Task OnShowLoginViewAsync()
    {
        if (!IsUsable)
        {
            Log.Error($"[IndependentRunnerService] 设备不可用，无法显示登录视图");
            return;
        }

        // When the launcher is hidden the method returns without logging, so the login view only
        // opens inside a visible launcher.
        if (!_windowProvider.IsLauncherWindowVisible) return;

        _windowProvider.ShowLoginView();

        _windowProvider.ShowLoadingView("账号正在检测中，请稍候...");

        // 给与两秒的时间让用户看到校验的效果
        var jointLoginTasks = new List<Task> { Task.Delay(2000), _loginUiProvider.CheckingJointLoginInfoAsync() };
        await Task.WhenAll(jointLoginTasks);

        // SSO is chosen when joint login is available; otherwise a QR code is requested before
        // switching, so the QR view opens already loading.
        if (_loginUiProvider.IsJointLoginAvailable())
            _windowProvider.SwitchLoginModeView(LoginMode.SSO);
        else
        {
            UICommands.FreshQrCode?.Execute(null);
            _windowProvider.SwitchLoginModeView(LoginMode.QrCode);
        }

        _windowProvider.HideLoadingView();
    }

    /// <summary>
    /// 切换登录模式为扫码登录
    /// </summary>
    private void OnSwitchToQrCodeLoginMode()
    {
        // The view switches first, then a fresh QR code is requested for it.
        _windowProvider.SwitchLoginModeView(LoginMode.QrCode);
        UICommands.FreshQrCode?.Execute(null);
    }

    /// <summary>
    /// 切换登录模式为普通登录
    /// </summary>
    private void OnSwitchToConventionalLoginMode()
    {
        // Invalidating stops the provider waiting on the current QR code before leaving QR mode;
        // the target is SSO when joint login is available, otherwise Password.
        UICommands.InvalidateQrCode?.Execute(null);
        _windowProvider.SwitchLoginModeView(_loginUiProvider.IsJointLoginAvailable() ? LoginMode.SSO : LoginMode.Password);
    }

    /// <summary>
    /// 切换登录模式为手输账号登录模式
    /// </summary>
    private void OnSwitchToPasswordLoginMode()
    {
        UICommands.InvalidateQrCode?.Execute(null);
        _windowProvider.SwitchLoginModeView(LoginMode.Password);
    }

    /// <summary>
    /// 显示重置密码的视图
    /// </summary>
    private void OnShowResetPasswordView()
    {
        ShowRegisterView(false);
    }

    /// <summary>
    /// 显示注册新账户的视图
    /// </summary>
    private void OnShowRegisterView()
    {
        ShowRegisterView(true);
    }

    /// <summary>
    /// Register and reset-password share one view model, told apart by the flag. Reset runs first
    /// so fields left from an earlier visit are cleared before the view shows, and RefreshCapture
    /// then loads a fresh capture for it.
    /// </summary>
    private void ShowRegisterView(bool isRegisterNewAccount)
    {
        var vm = _mainViewModel.LauncherViewModel.LoginViewModel.Register;
        vm.Reset();
        vm.IsViewVisible = true;
        vm.IsRegisterNewAccount = isRegisterNewAccount;

        UICommands.RefreshCapture?.Execute(null);
    }

    /// <summary>
    /// 显示退出登录的提示视图
    /// </summary>
    private void OnShowLogoutHint()
    {
        // The logout event is reported when the hint is shown, before the user confirms anything.
        _eventCollection.ReportEvent(FridayEventIds.AccountLogout);
        _windowProvider.ShowLogoutHint();
    }

    /// <summary>
    /// 启动课堂录制
    /// </summary>
    private async Task OnStartClassRecordAsync(StartClassRecordCommandArgs? args)
    {
        // 需要使用刚才登录的账户信息
        var accountInfo = args?.AccountInfo;
        // With a debugger attached a missing account throws; otherwise the gap is reported and the
        // login provider's current account is used instead.
        if (accountInfo is null)
        {
            if (Debugger.IsAttached)
                throw new ArgumentNullException(nameof(accountInfo), "开始录制课堂时，账户信息为空");
            // The report is not awaited, so startup continues without waiting for it.
            EsReporter.ReportExceptionAsync(["StartClass"], "开始录制课堂时，账户信息为空");
            accountInfo = _loginUiProvider.CurrentAccount;
        }

        _windowProvider.ShowLoadingView("启动课堂中，请稍候...");

        // 为了保证用户可以看到Loading，我们等待200ms
        await Task.Delay(200);

        // 向遥测服务获取最新的一轮环境请求结果
        var availabilityServices = await _environmentService.GetAvailableServicesAsync();
        var lightEnvironmentalAvailabilityInfo = _environmentService.GetLightEnvironmentalAvailabilityInfo(availabilityServices);

        EsReporter.ReportFlowInfoAsync("StartClass", "开始录制时，服务进程环境信息检测结果为:", lightEnvironmentalAvailabilityInfo);

        // 先判断是否环境存在异常，有的话就根据错误码提示用户
        if (lightEnvironmentalAvailabilityInfo.EnvironmentalState == EnvironmentAvailabilityType.Unavailable)
        {
            _windowProvider.ShowToStartExceptionView(lightEnvironmentalAvailabilityInfo.ErrorCode, lightEnvironmentalAvailabilityInfo.Message);
            return;
        }

        EsReporter.ReportFlowInfoAsync("StartClass", $"根据策略进行启动课堂录制", availabilityServices);
        var startClassResult = await _classroomService.StartAsync(availabilityServices, accountInfo);

        // A failed start returns before the timer starts and before the launcher is hidden, so the
        // error view shows inside the launcher.
        if (startClassResult.Success is false)
        {
            _windowProvider.ShowToStartExceptionView(startClassResult.ErrorCode, startClassResult.Message);
            return;
        }

        // A null args or any other source reports no start event.
        switch (args?.Source)
        {
            case UICommandsSource.StartFromQrCode:
                _eventCollection.ReportEvent(FridayEventIds.StartQrcode);
                break;
            case UICommandsSource.StartFromClickButton:
                _eventCollection.ReportEvent(FridayEventIds.StartClick);
                break;
        }

        // The timer starts only here, after a successful start, so recording ticks never run
        // before a class exists.
        _updateRecordingWindowDataTimer.Start();
        // class_id is set to an empty string when the result has no content or no class id.
        _eventCollection.SetProperties("class_id", startClassResult.Content?.ClassId ?? string.Empty);
        EsReporter.ReportFlowInfoAsync("StartClass", $"已完成策略启动，执行录制流程");

        _windowProvider.HideLoadingView();
        _windowProvider.InitializeAndShowRecordingMainWindow(accountInfo);

        // Hiding goes through the command, so the IsUsable check in OnSetLauncherWindowVisible
        // applies.
        UICommands.SetLauncherWindowVisible?.Execute(false);
    }

    /// <summary>
    /// 结束课堂录制
    /// </summary>
    private async Task OnStopClassRecordAsync(StopClassRecordCommandArgs? args)
    {
        // The timer is stopped before the windows are hidden, so no tick updates a recording
        // window that is being torn down.
        _updateRecordingWindowDataTimer.Stop();

        _windowProvider.HideAllRecordingWindows();

        _windowProvider.ShowLoadingView("结束课堂中，请稍候...");

        // ?? binds tighter than ?:, so this reads (flag ?? false) ? Minimized : Normal; a null
        // args gives Normal, while the timeout path sets the flag and gets Minimized.
        var windowState = args?.IsLauncherWindowMinimized ?? false ? WindowState.Minimized : WindowState.Normal;
        // 显示启动器窗口前先设置其状态，避免出现一瞬间的全屏窗口
        _windowProvider.SetLauncherWindowWindowState(windowState);
        // The launcher is shown before StopAsync is awaited, so the loading view is visible while
        // the class stops; this calls the provider directly rather than the command, so no
        // IsUsable check applies.
        _windowProvider.SetLauncherWindowVisible(true);

        var endResult = await _classroomService.StopAsync();
        // On failure the start-exception view is reused, and the end event and report tips are
        // skipped.
        if (endResult.Success is false)
        {
            _windowProvider.ShowToStartExceptionView(endResult.ErrorCode, endResult.Message);
            return;
        }

        switch (args?.Source)
        {
            case UICommandsSource.StopFromTimeout:
                _eventCollection.ReportEvent(FridayEventIds.EndAuto);
                break;
            case UICommandsSource.StopFromClickButton:
                _eventCollection.ReportEvent(FridayEventIds.EndManual);
                break;
        }

        // A missing result content counts as not a new user.
        _windowProvider.ShowReportTipsView(endResult.Content?.IsNewUser ?? false);

        _windowProvider.HideLoadingView();
    }

    /// <summary>
    /// 退出当前服务和UI并退出账户
    /// </summary>
    private void OnExitAndClearAccount()
    {
        // The launcher is hidden, QR waiting stopped and the account logged out before the shared
        // view model is reset.
        UICommands.SetLauncherWindowVisible?.Execute(false);
        UICommands.InvalidateQrCode?.Execute(null);
        UICommands.Logout?.Execute(null);
        _mainViewModel.Reset();
    }

    /// <summary>
    /// 设置启动器主窗口可见性
    /// </summary>
    private void OnSetLauncherWindowVisible(bool isVisible)
    {
        if (!IsUsable)
        {
            Log.Error($"[IndependentRunnerService] 设备不可用，无法显示Launcher窗口");
            return;
        }

        // The window state is restored to Normal only when showing; hiding leaves the state as it
        // is.
        if (isVisible)
            _windowProvider.SetLauncherWindowWindowState(WindowState.Normal);
        _windowProvider.SetLauncherWindowVisible(isVisible);
    }

    /// <summary>
    /// 课堂服务状态改变时处理
    /// </summary>
    private void ClassroomServiceOnHealthChanged(object? sender, AiClassroomHealthChangedEventArgs e)
    {
        if (!IsUsable) return;

        // Only an unhealthy report during an active recording is shown; healthy reports and
        // reports outside a recording are ignored. Four device codes get specific texts, every
        // other code gets the generic one, and :X appends the code in hexadecimal, so 255 appears
        // as (FF).
        if (e.Health is false && _classroomService.HasRecordingClass)
        {
            _windowProvider.SetRecordingMainWindowException($"{(e.ErrorCode switch
            {
                ErrorCodes.RecordingMicrophoneDeviceOffline => "音频异常，请检查麦克风",
                ErrorCodes.RecordingCameraDeviceOffline => "视频异常，请检查摄像头",
                ErrorCodes.RecordingRemoteScCameraDeviceOffline => "视频异常，请检查SC摄像头",
                ErrorCodes.RecordingRemoteTcCameraDeviceOffline => "视频异常，请检查TC摄像头",
                _ => "服务异常，数据可能丢失"
            })}({e.ErrorCode:X})");
        }
    }

    /// <summary>
    /// 录制即将达到超时阈值或最大时长时的状态回调
    /// </summary>
    private void ClassroomServiceOnClassroomTimeout(object? sender, AiClassroomTimeoutEventArgs e)
    {
        if (!IsUsable) return;

        // The work runs through the UI-thread dispatcher. Reaching the maximum duration takes
        // priority and stops the recording with a minimized launcher and the timeout source, so
        // EndAuto is reported; otherwise a prompt shows only when a prompt configuration is
        // supplied, and neither case does nothing.
        App.UIThreadInvokeAsync(() =>
        {
            if (e.ReachMaximumDuration)
            {
                var args = new StopClassRecordCommandArgs
                {
                    IsLauncherWindowMinimized = true,
                    Source = UICommandsSource.StopFromTimeout
                };
                UICommands.StopClassRecord?.Execute(args);
            }
            else if (e.TimePromptConfiguration is not null)
            {
                _windowProvider.ShowRecordingTimeoutWindow(e.TimePromptConfiguration, e.StartTime, e.MaxDuration);
            }
        });
    }

    /// <summary>
    /// 更新录制窗口的数据
    /// </summary>
    private void OnTimeChanged(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // The timer keeps firing every second until stopped, so this guard skips ticks when no
        // class is recording.
        if (!_classroomService.HasRecordingClass) return;
        _windowProvider.RecordingTick();
    }

    /// <summary>
    /// Three cases: during a recording the recording window is brought up; a visible but minimized
    /// launcher is restored; a hidden launcher is reset, shown, and the environment check rerun.
    /// </summary>
    private void OnUIActiveFormOtherProcess()
    {
        if (!IsUsable) return;

        App.UIThreadInvokeAsync(() =>
        {
            // 录制中需要弹出录制窗口
            if (_classroomService.HasRecordingClass)
                _windowProvider.ShowRecordingMainWindow();

            // 没录制中的话就弹出启动器窗口
            else if (_windowProvider.IsLauncherWindowVisible)
            {
                if (_windowProvider.IsLauncherWindowMinimized)
                    _windowProvider.SetLauncherWindowWindowState(WindowState.Normal);
            }
            else
            {
                // The reset clears the previous session's state before the launcher reappears, and
                // the check then runs with a null source, so no Recheck event is reported.
                _mainViewModel.Reset();
                UICommands.SetLauncherWindowVisible?.Execute(true);
                UICommands.CheckingEnvironment?.Execute(null);
            }
        });
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Only the timer and the login provider are released; the classroom event subscriptions
        // and the static UICommands assignments remain in place.
        _updateRecordingWindowDataTimer.Dispose();
        _loginUiProvider.Dispose();
    }
}
