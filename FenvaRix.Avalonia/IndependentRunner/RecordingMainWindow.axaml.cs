/*
 * A topmost recording window that is placed against a screen edge, shows live microphone levels,
 * and hides itself when it loses activation. The constructor sets the view model as DataContext,
 * subscribes to the peak service, and hands dragging and show/hide state to
 * RecordingMainWindowManager along with the sidebar window. Visibility drives the microphone:
 * becoming visible starts the peak service, and becoming hidden stops it and sets HasHidden on the
 * view model. ShowAtAlignmentAndPosition positions and shows the window, then keeps one
 * replaceable SizeChanged handler that re-applies the same position.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Avalonia.Utils;
using JetBrains.Annotations;
using CalleLio.Logging;
using CalleLio.Platforms.Device;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 开始录音窗口
/// </summary>
public partial class RecordingMainWindow : TopmostWindow
{
    /// <summary>
    /// 平移动画
    /// </summary>
    private readonly TranslateXAnimator _animation;

    /// <summary>
    /// 录音状态的 ViewModel
    /// </summary>
    private readonly RecordingViewModel _recordingViewModel;

    /// <summary>
    /// 录音窗口的控制类
    /// </summary>
    private readonly RecordingMainWindowManager _windowManager;

    /// <summary>
    /// 麦克风音频服务
    /// </summary>
    private readonly IPlatformImplMicrophonePeakService _microphonePeakService;

    /// <summary>
    /// 定时器
    /// </summary>
    private readonly DispatcherTimer _timer = new();

    /// <summary>
    /// 当前挂在 SizeChanged 上的重新定位处理，下次显示时先摘掉它
    /// </summary>
    private EventHandler<SizeChangedEventArgs>? _onSizeChange;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="recordingViewModel"></param>
    /// <param name="sidebarWindow"></param>
    /// <param name="microphonePeakService"></param>
    public RecordingMainWindow(
        RecordingViewModel recordingViewModel,
        RecordingSidebarWindow sidebarWindow,
        IPlatformImplMicrophonePeakService microphonePeakService)
    {
        InitializeComponent();
        DataContext = recordingViewModel;
        _microphonePeakService = microphonePeakService;
        _microphonePeakService.DataReceived += MicrophonePeakServiceOnDataReceived;
        _recordingViewModel = recordingViewModel;
        _animation = new TranslateXAnimator(RootContainer);
        _windowManager = new RecordingMainWindowManager(this, [sidebarWindow]);
        _windowManager.InitializeMainWindowDragMove(RootContainer);
        this.WatchActivationChanged(OnActivationChanged);
        RootContainer.HideShadowContainerOnWin7();
    }

    /// <summary>
    /// 麦克风音量数据接收委托
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MicrophonePeakServiceOnDataReceived(object? sender, MicrophoneDataReceivedEventArgs e)
    {
        // The returned task is discarded, so the data handler returns at once. The visualizer
        // control is only touched inside the UI-thread invoke.
        _ = App.UIThreadInvokeAsync(() =>
        {
            MicrophoneVisualizer.UpdateVisual(e.BytesRecorded, e.Data);
        });
    }

    /// <summary>
    /// 激活状态改变
    /// </summary>
    /// <param name="isActivated">是否激活</param>
    private void OnActivationChanged(bool isActivated)
    {
        if (isActivated)
        {
            Log.Debug("[App] MainWindow delay activated.");
        }
        else if (OwnedWindows.Count > 0)
        {
            // When the window owns other windows, losing activation is ignored, so focus moving to
            // one of those windows does not hide this one.
            Log.Debug("[App] MainWindow delay deactivated, but has owned windows, ignore.");
        }
        else
        {
            Log.Debug("[App] MainWindow delay deactivated, hide.");
            // Fire-and-forget: the hide runs through the manager without blocking the activation
            // callback.
            _ = HideMainWindow();
        }
    }

    /// <summary>
    /// 窗口显隐状态改变
    /// </summary>
    /// <param name="e"></param>
    protected override void IsVisibleChanged(AvaloniaPropertyChangedEventArgs e)
    {
        base.IsVisibleChanged(e);
        if (IsVisible)
        {
            _microphonePeakService.Start(null!);
        }
        else
        {
            // HasHidden is set on every hide and is never cleared here.
            _recordingViewModel.HasHidden = true;
            _microphonePeakService.Stop();
        }
    }

    /// <summary>
    /// 设置显示窗口的位置
    /// </summary>
    /// <param name="alignment">窗口的粘靠方向</param>
    /// <param name="relativeY">窗口的Y坐标的相对值</param>
    public void ShowAtAlignmentAndPosition(HorizontalAlignment alignment, double relativeY)
    {
        Log.Debug("[App] MainWindow Show Start");
        // A show request while the window is already showing or shown, with no hide requested
        // since, returns here, so the slide-in is not restarted and the window is not moved.
        switch (_windowManager.MainWindowState)
        {
            case MainWindowAnimatedState.Showing when _windowManager.IsShowRequested:
            case MainWindowAnimatedState.Shown when _windowManager.IsShowRequested:
                return;
        }

        Log.Debug("[App] MainWindow Show");
        HorizontalAlignment = alignment;
        AlignmentAndPosition(relativeY);
        // Not awaited, so the SizeChanged handler below is attached while the show is still in
        // progress.
        ShowMainWindow();
        // Removing the old handler first keeps only one handler attached. Without it, handlers
        // from earlier shows, each holding its own relativeY, would pile up and fight over the
        // position. Removing a null handler does nothing.
        SizeChanged -= _onSizeChange;
        SizeChanged += _onSizeChange = OnSizeChange;
        return;

        // ReSharper disable once VariableHidesOuterVariable
        void OnSizeChange(object? sender, SizeChangedEventArgs e)
        {
            // The local function captures relativeY, so every later resize re-centres on the Y
            // from the show call that attached it.
            AlignmentAndPosition(relativeY);
        }
    }

    /// <summary>
    /// 设置窗口的对其方向与位置
    /// </summary>
    /// <param name="relativeY"></param>
    private void AlignmentAndPosition(double relativeY)
    {
        // The gap from the screen edge is 8 minus the container padding on the docked side, and
        // never less than 0. For example, a right padding of 5 gives 3. A padding of 12 gives 0. A
        // padding of 5.6 is truncated to 5, which also gives 3.
        var margin = 8;
        var isRight = HorizontalAlignment == HorizontalAlignment.Right;
        if (isRight)
        {
            if (RootContainer.Padding.Right > margin)
            {
                margin = 0;
            }
            else
            {
                margin -= (int)RootContainer.Padding.Right;
            }
        }
        else
        {
            if (RootContainer.Padding.Left > margin)
            {
                margin = 0;
            }
            else
            {
                margin -= (int)RootContainer.Padding.Left;
            }
        }

        var screen = this.SafeGetScreen();
        var xAligned = this.CalculateAlignedPosition(screen, HorizontalAlignment).X;
        // The gap is always applied inward: it is subtracted from the x of a right-docked window
        // and added to the x of a left-docked one.
        var x = isRight ? xAligned - margin : xAligned + margin;
        // relativeY is the centre, so half the height in physical pixels is taken off. For
        // example, relativeY 500, Height 100 and scaling 1.5 give 425.
        var y = this.CalculateAlignedPositionYByRelativeY(screen, (int)(relativeY - Height * screen.Scaling / 2));
        Position = new PixelPoint(x, y);
    }

    /// <summary>
    /// 显示
    /// </summary>
    public async Task ShowMainWindow()
    {
        await _windowManager.ShowMainWindow(new WindowHideOptions());
        // Activating the window gives it focus, so a later deactivation reaches
        // OnActivationChanged.
        Activate();
        Log.Debug("[App] MainWindow Shown");
    }

    /// <summary>
    /// 隐藏
    /// </summary>
    public async Task HideMainWindow()
    {
        await _windowManager.HideMainWindow(new WindowHideOptions());
    }

    /// <summary>
    /// 缩小放大窗体
    /// </summary>
    /// <param name="isOpen">true放大，false缩小</param>
    /// <param name="duration">动画时长</param>
    [UsedImplicitly]
    public async Task AnimatedlyAsync(bool isOpen, TimeSpan? duration = null)
    {
        // In Win7 compatibility mode no slide takes place and the method returns immediately.
        if (OperatingSystemExtension.IsNeedCompatibleWin7()) return;
        // Opening slides from one window width off-screen to 0, and closing goes back. For
        // example, a left-docked window 300 wide opens from -300 to 0.
        var startValue = isOpen ? GetTransitionActualWidth() : 0;
        var endValue = isOpen ? 0 : GetTransitionActualWidth();
        var animationDuration = duration ?? TimeSpan.FromMilliseconds(300);
        await _animation.TranslateAsync(startValue, endValue, animationDuration);
        await Task.Delay(animationDuration);
    }

    /// <summary>
    /// 过渡的窗口实际宽度
    /// </summary>
    private double GetTransitionActualWidth()
    {
        var windowWidth = Width;
        // Only Left gives a negative offset. Right, and any other alignment, slide toward the
        // right.
        return HorizontalAlignment == HorizontalAlignment.Left ? -windowWidth : windowWidth;
    }

    /// <summary>
    /// 停止按钮
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void StopButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Log.Debug("[App] StopButton Clicked");
        // If no command is set, the click only logs.
        UICommands.ShowStopConfirmation?.Execute(null);
    }
}
