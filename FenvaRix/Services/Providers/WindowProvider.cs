/*
 * Drives the launcher and recording UI. Each public method except CloseAllPanel queues its work
 * through App.UIThreadInvokeAsync, so it returns before any change is made, and the change then
 * runs on the UI thread. Launcher screens are switched by setting visibility flags on view models
 * reached through MainViewModel; CloseAllPanel clears the panel flags first so that only the newly
 * requested panel stays up. Windows are created on first use and kept in fields, and a window is
 * rebuilt when its field is null or the window is closed. The timeout and stop-confirmation
 * prompts are placed against the recording sidebar, and sidebar clicks are ignored while either
 * prompt is visible.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CalleLio.Account;
using CalleLio.Configuration;
using CalleLio.Logging;
using CalleLio.Platforms.Device;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.IndependentRunner;
using FenvaRix.Avalonia.IndependentRunner.Converters;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Avalonia.Utils;

namespace FenvaRix.Services.Providers;

/// <summary>
/// 窗口供应程序，管理所有窗口的显示与隐藏。
/// </summary>
internal class WindowProvider
{
    /// <summary>
    /// Root of every view model used here; the protected properties below read through it on each
    /// access rather than caching.
    /// </summary>
    private readonly MainViewModel _mainViewModel;
    /// <summary>
    /// Used only as a constructor argument when a new RecordingMainWindow is built.
    /// </summary>
    private readonly IPlatformImplMicrophonePeakService _microphonePeakService;

    /// <summary>
    /// Window fields stay null until first shown and are replaced when IsClosed is true; apart from
    /// the sidebar click handler, they are read and written inside the queued UI-thread lambdas.
    /// </summary>
    private LauncherWindow? _launcherWindow;
    private RecordingMainWindow? _recordingMainWindow;
    private RecordingSidebarWindow? _recordingSidebarWindow;
    private RecordingTimeoutWindow? _recordingTimeoutWindow;
    private RecordingStopConfirmationWindow? _recordingStopConfirmationWindow;

    /// <summary>
    /// 初始化 <see cref="WindowProvider"/> 类的新实例。
    /// </summary>
    /// <param name="mainViewModel">主界面视图模型。</param>
    /// <param name="microphonePeakService">麦克风音频峰值检测服务。</param>
    public WindowProvider(MainViewModel mainViewModel, IPlatformImplMicrophonePeakService microphonePeakService)
    {
        _mainViewModel = mainViewModel;
        _microphonePeakService = microphonePeakService;
    }

    /// <summary>
    /// 获取启动器视图模型。
    /// </summary>
    protected LauncherViewModel LauncherViewModel => _mainViewModel.LauncherViewModel;

    #region 加载中

    /// <summary>
    /// 显示加载中视图。
    /// </summary>
    /// <param name="message">加载消息。</param>
    public void ShowLoadingView(string message)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message($"[UI] 显示加载中视图：{message}");

            // The flag is set before the message, and both are set in the same queued call, so the
            // view never shows an old message after this runs.
            LauncherViewModel.IsLoadingViewVisible = true;
            LauncherViewModel.LoadingViewMessage = message;
        });
    }

    /// <summary>
    /// 隐藏加载中视图。
    /// </summary>
    public void HideLoadingView()
    {
        App.UIThreadInvokeAsync(() =>
        {
            // Logs only when the view was actually visible, so repeated hides stay quiet; both
            // fields are still reset every time.
            if (LauncherViewModel.IsLoadingViewVisible)
            {
                Log.Message("[UI] 隐藏加载中视图");
            }

            LauncherViewModel.IsLoadingViewVisible = false;
            LauncherViewModel.LoadingViewMessage = null;
        });
    }

    #endregion

    #region 环境初始化

    /// <summary>
    /// 获取环境初始化视图模型。
    /// </summary>
    protected InitializeViewModel InitializeViewModel => LauncherViewModel.InitializeViewModel;

    #endregion

    #region 主窗口

    /// <summary>
    /// 获取一个值，指示“启动器窗口”是否正在显示。
    /// </summary>
    public bool IsLauncherWindowVisible => _launcherWindow is { IsVisible: true };

    /// <summary>
    /// 获取一个值，指示“启动器窗口”是否已最小化。
    /// </summary>
    public bool IsLauncherWindowMinimized => _launcherWindow is { WindowState: WindowState.Minimized };

    /// <summary>
    /// 设置启动器窗口（主窗口）是否显示。
    /// </summary>
    /// <param name="isVisible">是否显示。</param>
    public void SetLauncherWindowVisible(bool isVisible)
    {
        App.UIThreadInvokeAsync(() =>
        {
            if (isVisible)
            {
                // A closed Avalonia window cannot be shown again, so a new one is built around the
                // same LauncherViewModel.
                if (_launcherWindow == null || _launcherWindow.IsClosed)
                {
                    _launcherWindow = new LauncherWindow(LauncherViewModel);
                }

                Log.Message("[UI] 显示主窗口");
                _launcherWindow.Show();
                return;
            }

            // Hiding never creates a window: with no window or a closed one, the request is a
            // no-op.
            if (_launcherWindow == null || _launcherWindow.IsClosed)
            {
                return;
            }

            Log.Message("[UI] 隐藏主窗口");
            _launcherWindow.Hide();
        });
    }

    /// <summary>
    /// 设置启动器窗口（主窗口）的窗口状态。
    /// </summary>
    /// <param name="windowState">窗口状态。</param>
    public void SetLauncherWindowWindowState(WindowState windowState)
    {
        App.UIThreadInvokeAsync(() =>
        {
            // With no live window the requested state is dropped, not stored for later; otherwise
            // the state is applied and the window is activated.
            if (_launcherWindow == null || _launcherWindow.IsClosed)
            {
                return;
            }

            _launcherWindow.WindowState = windowState;
            _launcherWindow.Activate();
        });
    }

    #endregion

    #region 启动器 - 正常 | 正常环境不显示直接进入登录

    /// <summary>
    /// 显示系统就绪视图。
    /// </summary>
    public void ShowEnvironmentReadinessView()
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示系统就绪视图");

            // Order matters: panels are closed, then InitializeViewModel is reset, and only then
            // are the result fields set, so Reset cannot wipe them.
            CloseAllPanel();
            ResetAndShowCheckedResultInfo();

            InitializeViewModel.IsInitializedViewVisible = true;

            InitializeViewModel.IsEnvironmentNormal = true;
            InitializeViewModel.EnvironmentStatusIconType = StatusIconType.Success;
            InitializeViewModel.EnvironmentCheckedResult = "课堂智能反馈系统已准备就绪";
        });
    }

    #endregion

    #region 启动器 - 异常

    /// <summary>
    /// 显示环境异常视图。
    /// </summary>
    public void ShowEnvironmentExceptionView(int code, string message, bool isEnvironmentUnavailable)
    {
        App.UIThreadInvokeAsync(() =>
        {
            // The report task is discarded, so a failed report does not stop the view from
            // updating; the code is formatted as hex, so 255 appears as "(FF)".
            _ = EsReporter.ReportCriticalFlowInfoAsync("Environment", $"[UI] 显示环境异常视图，{message} ({code:X})，是否是阻断性异常：{isEnvironmentUnavailable}");

            CloseAllPanel();
            ResetAndShowCheckedResultInfo();

            InitializeViewModel.IsInitializedViewVisible = true;

            InitializeViewModel.IsEnvironmentUnavailable = isEnvironmentUnavailable;
            // A blocking problem shows the Error icon and a non-blocking one shows Warning; for
            // example, code 26 with message "m" yields "m (1A)".
            InitializeViewModel.EnvironmentStatusIconType = isEnvironmentUnavailable ? StatusIconType.Error : StatusIconType.Warning;
            InitializeViewModel.EnvironmentCheckedResult = $"{message} ({code:X})";
        });
    }

    /// <summary>
    /// Shared by the readiness and exception views; it runs synchronously inside their UI-thread
    /// lambdas, and the callers set their own result fields afterwards.
    /// </summary>
    private void ResetAndShowCheckedResultInfo()
    {
        InitializeViewModel.Reset();

        InitializeViewModel.IsEnvironmentCheckedResultViewVisible = true;
    }

    /// <summary>
    /// 获取登录视图模型。
    /// </summary>
    protected LoginViewModel LoginViewModel => LauncherViewModel.LoginViewModel;

    #endregion

    #region 登录

    /// <summary>
    /// 显示登录视图。
    /// </summary>
    public void ShowLoginView()
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示登录视图");

            CloseAllPanel();
            LoginViewModel.IsLoginViewVisible = true;
        });
    }

    /// <summary>
    /// 显示退出账号提示。
    /// </summary>
    public void ShowLogoutHint()
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示退出账号提示");

            LoginViewModel.IsExitAccountHintVisible = true;
        });
    }

    /// <summary>
    /// 切换账号登录模式。
    /// </summary>
    /// <param name="loginMode">账号登录模式</param>
    public void SwitchLoginModeView(LoginMode loginMode)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message($"[UI] 切换账号登录模式：{loginMode}");

            LoginViewModel.LoginMode = loginMode;
        });
    }

    /// <summary>
    /// 显示指定登录模式的异常视图。
    /// </summary>
    /// <param name="loginMode">账号登录模式</param>
    /// <param name="exception">异常信息</param>
    public void ShowLoginModeViewException(LoginMode loginMode, string exception)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message($"[UI] 显示{loginMode}登录模式异常视图：{exception}");

            // Both SSO and password exceptions are cleared first, so at most one is shown; any
            // other mode ends with both hidden, and QrCodeLogin is left as it is.
            LoginViewModel.JointLogin.IsExceptionVisible = false;
            LoginViewModel.PasswordLogin.IsExceptionVisible = false;

            if (loginMode == LoginMode.SSO)
            {
                LoginViewModel.JointLogin.IsExceptionVisible = true;
                LoginViewModel.JointLogin.ExceptionMessage = exception;
            }
            else if (loginMode == LoginMode.Password)
            {
                LoginViewModel.PasswordLogin.IsExceptionVisible = true;
                LoginViewModel.PasswordLogin.ExceptionMessage = exception;
            }
        });
    }

    /// <summary>
    /// 隐藏所有登录模式的异常视图。
    /// </summary>
    public void HideLoginModeViewException()
    {
        App.UIThreadInvokeAsync(() =>
        {
            // All three modes are cleared whatever the current LoginMode is; the mode is only
            // logged.
            Log.Message($"[UI] 隐藏登录模式异常视图，此时模式为：{LoginViewModel.LoginMode}");

            LoginViewModel.JointLogin.IsExceptionVisible = false;
            LoginViewModel.JointLogin.ExceptionMessage = null;

            LoginViewModel.QrCodeLogin.IsExceptionVisible = false;
            LoginViewModel.QrCodeLogin.ExceptionMessage = null;

            LoginViewModel.PasswordLogin.ExceptionMessage = null;
            LoginViewModel.PasswordLogin.IsExceptionVisible = false;
        });
    }

    #endregion

    #region 环境上课前 - 待开课

    /// <summary>
    /// 获取待开课视图模型。
    /// </summary>
    protected ToBeStartedViewModel ToBeStartedViewModel => LauncherViewModel.ToBeStartedViewModel;

    /// <summary>
    /// 初始化并显示“待开课”视图。
    /// </summary>
    public void InitializeAndShowToBeStartedView()
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示准备视图");

            CloseAllPanel();
            ToBeStartedViewModel.IsReportTipsVisible = false;
            ToBeStartedViewModel.IsToBeStartedViewVisible = true;

            // Copies whatever the last environment check left in InitializeViewModel, so the
            // status shown here depends on ShowEnvironmentReadinessView or
            // ShowEnvironmentExceptionView having run earlier.
            ToBeStartedViewModel.StatusIconType = InitializeViewModel.EnvironmentStatusIconType;
            ToBeStartedViewModel.StatusMessage = InitializeViewModel.EnvironmentCheckedResult;
        });
    }

    /// <summary>
    /// 显示开课异常视图。
    /// </summary>
    public void ShowToStartExceptionView(int code, string message)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message($"[UI] 显示开课异常视图，{message} ({code:X})");

            CloseAllPanel();
            // Report tips are hidden so the error status is what the view shows.
            ToBeStartedViewModel.IsReportTipsVisible = false;
            ToBeStartedViewModel.IsToBeStartedViewVisible = true;

            ToBeStartedViewModel.StatusIconType = StatusIconType.Error;
            ToBeStartedViewModel.StatusMessage = $"{message} ({code:X})";
        });
    }

    /// <summary>
    /// 显示开课结束视图。
    /// </summary>
    /// <param name="isNewUser">是否是新用户。</param>
    public void ShowReportTipsView(bool isNewUser)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示开课结束视图");

            CloseAllPanel();
            // The new-user choice is set before the tips become visible, so the first render uses
            // the right variant.
            ToBeStartedViewModel.IsUseNewUserReportTips = isNewUser;
            ToBeStartedViewModel.IsToBeStartedViewVisible = true;
            ToBeStartedViewModel.IsReportTipsVisible = true;
        });
    }

    #endregion

    #region 录制 - 录制中

    /// <summary>
    /// 获取录制视图模型。
    /// </summary>
    protected RecordingViewModel RecordingViewModel => _mainViewModel.RecordingViewModel;

    /// <summary>
    /// 执行录制计时。
    /// </summary>
    public void RecordingTick()
    {
        App.UIThreadInvokeAsync(() =>
        {
            // Both counters go up by one for each call; RecordingViewModel.Reset is called when
            // the main window is initialized.
            RecordingViewModel.InitialDuration++;
            RecordingViewModel.Duration++;

            // Auto-hides the main window once InitialDuration passes 3, but only if HasHidden is
            // false and the window is visible.
            if (RecordingViewModel is { InitialDuration: > 3, HasHidden: false } && _recordingMainWindow is { IsVisible: true })
            {
                _recordingMainWindow.HideMainWindow();
            }

            // The timeout prompt only receives ticks while it is visible.
            if (_recordingTimeoutWindow?.IsVisible is true)
            {
                _recordingTimeoutWindow.Tick();
            }
        });
    }

    /// <summary>
    /// 初始化并显示录制主窗口。
    /// </summary>
    public void InitializeAndShowRecordingMainWindow(AccountInfo accountInfo)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示录制主窗口");

            // Reset runs before the account is assigned, so the new account is not cleared.
            RecordingViewModel.Reset();
            RecordingViewModel.CurrentAccountInfo = accountInfo;

            if (_recordingMainWindow == null || _recordingMainWindow.IsClosed)
            {
                // A new main window is given the sidebar from GetRecordingSidebarWindow, which
                // creates it on demand, and is placed at the right edge at half the screen height,
                // e.g. 540 on a 1080-pixel screen.
                _recordingMainWindow = new RecordingMainWindow(RecordingViewModel, GetRecordingSidebarWindow(), _microphonePeakService);
                _recordingMainWindow.Show();

                var screen = _recordingMainWindow.SafeGetScreen();
                _recordingMainWindow.ShowAtAlignmentAndPosition(HorizontalAlignment.Right, screen.Bounds.Height / 2d);
            }
            else
            {
                // Reusing the window queues a second UI-thread call instead of showing it at once.
                ShowRecordingMainWindow();
            }
        });
    }

    /// <summary>
    /// 显示录制主窗口。
    /// </summary>
    public void ShowRecordingMainWindow()
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示录制主窗口");

            // Does not create a window; initializing one is left to
            // InitializeAndShowRecordingMainWindow.
            if (_recordingMainWindow == null || _recordingMainWindow.IsClosed)
            {
                Log.Error("[UI] 显示录制主窗口失败，窗口已关闭");
                return;
            }

            _recordingMainWindow.ShowMainWindow();
        });
    }

    /// <summary>
    /// 设置录制主窗口异常。
    /// </summary>
    /// <param name="message">异常信息</param>
    public void SetRecordingMainWindowException(string message)
    {
        App.UIThreadInvokeAsync(() =>
        {
            Log.Message("[UI] 显示录制主窗口");

            // Only view-model state changes, so this works whether or not the main window exists.
            RecordingViewModel.IsHealth = false;
            RecordingViewModel.Message = message;
        });
    }

    /// <summary>
    /// 显示录制中超时提示窗口。
    /// </summary>
    public void ShowRecordingTimeoutWindow(TimePromptConfiguration configuration, long startTime, int maxDuration)
    {
        App.UIThreadInvokeAsync(async void () =>
        {
            // The lambda is async void, so exceptions from the awaited hide or the window calls
            // are caught and logged here instead of escaping.
            try
            {
                if (_recordingMainWindow is { IsVisible: true })
                {
                    // The main window is hidden and awaited before the prompt appears, so the two
                    // do not overlap.
                    await _recordingMainWindow.HideMainWindow();
                }

                // 录制中停止确认提示窗口显示时，隐藏它
                if (_recordingStopConfirmationWindow is { IsVisible: true })
                {
                    _recordingStopConfirmationWindow.Hide();
                }

                // The visible sidebar is the anchor for positioning; without it nothing is shown,
                // though the main window and confirmation prompt have already been hidden.
                if (_recordingSidebarWindow == null || _recordingSidebarWindow.IsClosed || !_recordingSidebarWindow.IsVisible)
                {
                    Log.Error("[UI] 显示录制中超时提示窗口失败，侧边栏窗口未显示");
                    return;
                }

                Log.Message("[UI] 显示录制中超时提示窗口");

                if (_recordingTimeoutWindow == null || _recordingTimeoutWindow.IsClosed)
                {
                    _recordingTimeoutWindow = new RecordingTimeoutWindow();
                }

                // A reused window is reset with a fresh TimePromptViewModel on each call, so
                // earlier countdown state is replaced.
                _recordingTimeoutWindow.Reset(TimePromptViewModel.Create(configuration, startTime, maxDuration));
                _recordingTimeoutWindow.ShowAtAlignmentAndPosition(_recordingSidebarWindow);
            }
            catch (Exception ex)
            {
                Log.Error($"[UI] 显示录制中超时提示窗口失败：{ex}");
            }
        });
    }

    /// <summary>
    /// 显示录制中停止确认提示窗口。
    /// </summary>
    public void ShowStopConfirmationWindow()
    {
        App.UIThreadInvokeAsync(async void () =>
        {
            try
            {
                // The timeout prompt takes priority: the confirmation is skipped while it is
                // visible, and showing the timeout prompt hides the confirmation, so at most one
                // is up.
                if (_recordingTimeoutWindow is { IsVisible: true })
                {
                    Log.Message("[UI] 已显示录制中超时提示窗口，忽略显示录制中停止确认提示窗");
                    return;
                }

                if (_recordingMainWindow is { IsVisible: true })
                {
                    await _recordingMainWindow.HideMainWindow();
                }

                if (_recordingSidebarWindow == null || _recordingSidebarWindow.IsClosed || !_recordingSidebarWindow.IsVisible)
                {
                    Log.Error("[UI] 显示录制中停止确认提示窗口失败，侧边栏窗口未显示");
                    return;
                }

                Log.Message("[UI] 显示录制中停止确认提示窗口");

                // A reused confirmation window is shown again without any reset.
                if (_recordingStopConfirmationWindow == null || _recordingStopConfirmationWindow.IsClosed)
                {
                    _recordingStopConfirmationWindow = new RecordingStopConfirmationWindow();
                }

                _recordingStopConfirmationWindow.ShowAtAlignmentAndPosition(_recordingSidebarWindow);
            }
            catch (Exception ex)
            {
                Log.Error($"[UI] 显示录制中停止确认提示窗口失败：{ex}");
            }
        });
    }

    /// <summary>
    /// 隐藏所有录制相关窗口。
    /// </summary>
    public void HideAllRecordingWindows()
    {
        App.UIThreadInvokeAsync(async void () =>
        {
            try
            {
                Log.Message("[UI] 隐藏所有录制相关窗口");

                // The main window's own HideMainWindow is awaited first, then Hide is called on
                // every window; windows never created are skipped by the null-conditional calls.
                if (_recordingMainWindow is { IsVisible: true })
                {
                    await _recordingMainWindow.HideMainWindow();
                }

                // Windows are hidden, not closed, so later show calls reuse them instead of
                // rebuilding.
                _recordingMainWindow?.Hide();
                _recordingSidebarWindow?.Hide();
                _recordingTimeoutWindow?.Hide();
                _recordingStopConfirmationWindow?.Hide();
            }
            catch (Exception ex)
            {
                Log.Error($"[UI] 隐藏所有录制相关窗口失败：{ex}");
            }
        });
    }

    /// <summary>
    /// Click is subscribed only when a sidebar is created, so reusing it never adds duplicate
    /// handlers.
    /// </summary>
    private RecordingSidebarWindow GetRecordingSidebarWindow()
    {
        if (_recordingSidebarWindow == null || _recordingSidebarWindow.IsClosed)
        {
            _recordingSidebarWindow = new RecordingSidebarWindow();
            _recordingSidebarWindow.Click += OnRecordingSidebarClick;
        }

        return _recordingSidebarWindow;
    }

    /// <summary>
    /// After the guard passes, the main window opens on the sidebar's side, level with the
    /// sidebar's vertical center.
    /// </summary>
    private void OnRecordingSidebarClick(object? sender, EventArgs e)
    {
        if (!IsCanRecordingSidebarClickResponsive())
        {
            return;
        }

        Log.Message("[UI] 侧边栏点击事件，显示录制中窗口");

        // The handler is attached only to sidebars stored in this field, and the guard has already
        // checked the main window.
        var recordingSidebarWindow = _recordingSidebarWindow!;
        // The sidebar-local point is converted to screen pixels; a sidebar 200 units tall gives
        // the local point (0, 100), whose screen Y is used.
        var pixelPoint = recordingSidebarWindow.PointToScreen(new global::Avalonia.Point(0, recordingSidebarWindow.Height / 2));
        _recordingMainWindow!.ShowAtAlignmentAndPosition(recordingSidebarWindow.HorizontalAlignment, pixelPoint.Y);
    }

    /// <summary>
    /// Checks run in order: a missing or closed main window logs an error; a visible timeout or
    /// confirmation prompt only logs a message; each returns false.
    /// </summary>
    private bool IsCanRecordingSidebarClickResponsive()
    {
        if (_recordingMainWindow == null || _recordingMainWindow.IsClosed)
        {
            Log.Error("[UI] 侧边栏点击事件，但录制中窗口已关闭，忽略该事件");
            return false;
        }

        if (_recordingTimeoutWindow?.IsVisible is true)
        {
            Log.Message("[UI] 侧边栏点击事件，但录制中超时提示窗口已显示，忽略该事件");
            return false;
        }

        if (_recordingStopConfirmationWindow?.IsVisible is true)
        {
            Log.Message("[UI] 侧边栏点击事件，但录制中退出确认提示窗口已显示，忽略该事件");
            return false;
        }

        return true;
    }

    #endregion

    #region 全局

    /// <summary>
    /// 强制关闭所有面板。
    /// </summary>
    public void CloseAllPanel()
    {
        // Callers run inside UI-thread lambdas that show their own view right after this call, so
        // the loading view is hidden at once like the flags below; a queued hide would also hide a
        // loading view shown right after the caller's view.
        LauncherViewModel.IsLoadingViewVisible = false;
        LauncherViewModel.LoadingViewMessage = null;

        // Only top-level panel flags are cleared; sub-state such as report tips, exception hints
        // and the recording windows is left alone. No queueing happens here, so it is meant to run
        // on the UI thread, as every caller in this class does.
        LoginViewModel.IsLoginViewVisible = false;
        InitializeViewModel.IsInitializedViewVisible = false;
        ToBeStartedViewModel.IsToBeStartedViewVisible = false;
    }

    #endregion
}
