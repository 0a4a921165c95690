/*
 * Coordinates the recording main window with its sidebar windows: showing the main window animates
 * it in while the sidebars animate out, and hiding does the reverse. The public show and hide
 * methods skip a request that repeats the last one while the window is still heading that way.
 * Otherwise they record the requested direction and hand it to a KeepLastReentrancyTask, whose
 * delegate calls ShowOrHideMainWindow. That method picks one of the two core methods, which keep
 * MainWindowState up to date and set it to Broken when an animation fails. Separately, a control
 * can be made to drag the main window vertically, with every sidebar window following it.
 */
using System.Collections.Immutable;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using dotnetCampus.Threading;
using dotnetCampus.Threading.Reentrancy;
using FenvaRix.Avalonia.Utils;
using CalleLio;
using Logging = CalleLio.Logging;
using AppWindowManager = FenvaRix.Avalonia.IndependentRunner.RecordingMainWindowManager;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 录制的主窗口状态枚举
/// </summary>
public enum MainWindowAnimatedState
{
    /// <summary>
    /// 正在显示主窗口
    /// </summary>
    Showing = 1,

    /// <summary>
    /// 主窗口已显示
    /// </summary>
    Shown = 2,

    /// <summary>
    /// 正在隐藏主窗口
    /// </summary>
    Hiding = 3,

    /// <summary>
    /// 主窗口已隐藏
    /// </summary>
    Hidden = 4,

    /// <summary>
    /// 主窗口显示/隐藏状态损坏
    /// </summary>
    Broken = 0,
}

public class RecordingMainWindowManager
{
    private readonly RecordingMainWindow _mainWindow;
    private readonly ImmutableArray<RecordingSidebarWindow> _sideToggleWindows;

    public RecordingMainWindowManager(RecordingMainWindow mainWindow, ImmutableArray<RecordingSidebarWindow> sideToggleWindows)
    {
        _mainWindow = mainWindow;
        _sideToggleWindows = sideToggleWindows;
        // The delegate returns 0 only because the task's result type is int; neither public method
        // uses that result.
        _showHideTask = new KeepLastReentrancyTask<(bool ShowOrHide, WindowHideOptions Options), int>(
            async showOrHide =>
            {
                await ShowOrHideMainWindow(showOrHide).ConfigureAwait(false);
                return 0;
            }, true);
    }

    /// <summary>
    /// Until the first show or hide finishes, this holds the enum's default value 0, which is
    /// Broken, so neither public guard blocks the first request.
    /// </summary>
    public MainWindowAnimatedState MainWindowState { get; private set; }

    /// <summary>
    /// Whether the last accepted request was a show (false: a hide), which is what the window ends in
    /// once any running animation and the request queued behind it are done.
    /// </summary>
    public bool IsShowRequested { get; private set; }
    private readonly KeepLastReentrancyTask<(bool ShowOrHide, WindowHideOptions Options), int> _showHideTask;

    public async Task ShowMainWindow(WindowHideOptions options)
    {
        Dispatcher.UIThread.CheckAccess();

        // A duplicate request returns at once without waiting for the running animation; a show
        // after a hide queued behind the running show is queued in its place.
        if (IsShowRequested && MainWindowState is MainWindowAnimatedState.Showing or MainWindowAnimatedState.Shown)
        {
            Logging.Log.Debug($"[{nameof(AppWindowManager)}] MainWindow is in {MainWindowState} state, cannot show.");
            return;
        }

        // The flag is set before awaiting so that a call made while this animation runs already
        // sees the new direction in its guard.
        IsShowRequested = true;
        await _showHideTask.InvokeAsync((true, options));
    }

    public async Task HideMainWindow(WindowHideOptions options)
    {
        Dispatcher.UIThread.CheckAccess();

        // Mirrors the show guard: a hide returns at once only when the last request was a hide and
        // the state is Hiding or Hidden. From Broken, both guards let the request through.
        if (!IsShowRequested && MainWindowState is MainWindowAnimatedState.Hiding or MainWindowAnimatedState.Hidden)
        {
            Logging.Log.Debug($"[{nameof(AppWindowManager)}] MainWindow is in {MainWindowState} state, cannot hide.");
            return;
        }

        IsShowRequested = false;
        await _showHideTask.InvokeAsync((false, options));
    }

    private async Task ShowOrHideMainWindow((bool ShowOrHide, WindowHideOptions Options) arguments)
    {
        // The flag picks the direction: true shows and false hides. The options only supply the
        // animation duration to the core methods.
        var (showOrHide, options) = arguments;
        if (showOrHide)
        {
            await ShowMainWindowCore(options);
        }
        else
        {
            await HideMainWindowCore(options);
        }
    }

    private async Task ShowMainWindowCore(WindowHideOptions options)
    {
        try
        {
            MainWindowState = MainWindowAnimatedState.Showing;
            Logging.Log.Debug("[" + nameof(AppWindowManager) + "] " + nameof(ShowMainWindow));
            // The window is shown before its entrance animation starts so that the animation is
            // visible.
            _mainWindow.Show();

            var tasks = new List<Task>();
            tasks.Add(_mainWindow.AnimatedlyAsync(true, options.AnimationDuration));
            // Every sidebar window given to the constructor animates out while the main window
            // animates in.
            tasks.AddRange(_sideToggleWindows.Select(x => x.HideAnimatedly()));

            // Task.WhenAll waits for every animation; if any of them faults, the await rethrows
            // and the catch below runs.
            await Task.WhenAll(tasks.ToArray());

            Logging.Log.Debug("[" + nameof(AppWindowManager) + "] " + nameof(ShowMainWindow) + " Done");
            MainWindowState = MainWindowAnimatedState.Shown;
        }
        catch
        {
            Logging.Log.Error("[" + nameof(AppWindowManager) + "] " + nameof(ShowMainWindow) + " Failed");
            // Broken matches neither guard's states, so the next show or hide is not skipped after
            // a failure.
            MainWindowState = MainWindowAnimatedState.Broken;
            throw;
        }
    }

    private async Task HideMainWindowCore(WindowHideOptions options)
    {
        try
        {
            MainWindowState = MainWindowAnimatedState.Hiding;
            Logging.Log.Debug("[" + nameof(AppWindowManager) + "] " + nameof(HideMainWindow));

            var tasks = new List<Task>();
            tasks.Add(_mainWindow.AnimatedlyAsync(false, options.AnimationDuration));
            tasks.AddRange(_sideToggleWindows.Select(x => x.ShowAnimatedly()));

            await Task.WhenAll(tasks.ToArray());
            // The window is hidden only after every animation completes. If an animation throws,
            // this line is skipped and the window stays shown.
            _mainWindow.Hide();

            Logging.Log.Debug("[" + nameof(AppWindowManager) + "] " + nameof(HideMainWindow) + " Done");
            MainWindowState = MainWindowAnimatedState.Hidden;
        }
        catch
        {
            Logging.Log.Error("[" + nameof(AppWindowManager) + "] " + nameof(HideMainWindow) + " Failed");
            MainWindowState = MainWindowAnimatedState.Broken;
            throw;
        }
    }

    public void InitializeMainWindowDragMove(Control control)
    {
        // Drag moving starts on the first attachment only, because the handler unsubscribes itself
        // before starting it.
        control.AttachedToVisualTree += OnAttachedToVisualTree;

        void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
        {
            control.AttachedToVisualTree -= OnAttachedToVisualTree;
            StartDragMove();
        }

        void StartDragMove()
        {
            var window = control.GetTopLevelWindow();
            // The cast requires a classic desktop lifetime; under any other lifetime it throws an
            // InvalidCastException.
            var lifetime = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
            new InputElementDragMove(control, window)
            {
                DragThreshold = (1, 1, 1),
                PixelPositionGetter = () => window.Position,
                PixelPositionSetter = p =>
                {
                    var screen = window.SafeGetScreen();
                    var workingArea = screen.BugfixGetWorkingArea();
                    var scaling = screen.Scaling;
                    // Only Y follows the drag: X keeps its current value, and
                    // CalculateAlignedPositionYByRelativeY turns the dragged Y into the new window
                    // Y.
                    window.Position = new PixelPoint(
                        window.Position.X,
                        window.CalculateAlignedPositionYByRelativeY(screen, p.Y));

                    // This loops over every open RecordingSidebarWindow in the application, not
                    // only those passed to the constructor. Scaling and the working area both come
                    // from the main window's screen.
                    foreach (var sidebarWindow in lifetime.Windows.OfType<RecordingSidebarWindow>())
                    {
                        // This centres the sidebar on the main window, e.g. Y 100, height 400,
                        // sidebar height 100 at scaling 1.5 gives 100 + (400 - 100) * 1.5 / 2 = 325.
                        var y0 = window.Position.Y + (int)((window.Height - sidebarWindow.Height) * scaling / 2);
                        // The clamp keeps the whole sidebar within the working area.
                        var y = Math.Clamp(
                            y0,
                            workingArea.Y,
                            workingArea.Bottom - (int)Math.Round(sidebarWindow.Height * scaling));
                        // Each sidebar keeps its own X and takes only the clamped Y.
                        sidebarWindow.Position = new PixelPoint(
                            sidebarWindow.Position.X,
                            y);
                    }
                },
            }.Start();
        }
    }
}
