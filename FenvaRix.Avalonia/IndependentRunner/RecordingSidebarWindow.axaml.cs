/*
 * Shows and hides the sidebar with a horizontal slide of its root container, and raises Click when
 * it is tapped. The first show places it at the aligned position. Later shows align only the
 * horizontal position and keep the current vertical one.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Layout;
using FenvaRix.Avalonia.Utils;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 录制主窗口收起后贴在屏幕边上的侧边栏，点击后重新打开主窗口。
/// </summary>
public partial class RecordingSidebarWindow : TopmostWindow
{
    /// <summary>
    /// 滑入滑出的动画时长。
    /// </summary>
    private static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(300);

    private readonly TranslateXAnimator _animation;

    /// <summary>
    /// 是否已显示过（首次显示时垂直居中，之后保持拖动后的位置）。
    /// </summary>
    private bool _hasShown;

    public RecordingSidebarWindow()
    {
        InitializeComponent();
        _animation = new TranslateXAnimator(RootContainer);
    }

    /// <summary>
    /// 点击侧边栏。
    /// </summary>
    public event EventHandler? Click;

    /// <summary>
    /// 显示在屏幕边上并从边外滑入。
    /// </summary>
    public async Task ShowAnimatedly()
    {
        Show();
        var aligned = this.CalculateAlignedPosition(this.SafeGetScreen(), HorizontalAlignment);
        Position = new PixelPoint(aligned.X, _hasShown ? Position.Y : aligned.Y);
        _hasShown = true;
        // Slides in from a full window width beyond the edge. Example: when aligned left, the
        // offset goes from -Width to 0.
        await _animation.TranslateAsync(GetOffscreenOffset(), 0, AnimationDuration);
    }

    /// <summary>
    /// 滑出到屏幕边外后隐藏。
    /// </summary>
    public async Task HideAnimatedly()
    {
        // A window that is already hidden is skipped, so the slide-out does not play again.
        if (!IsVisible)
        {
            return;
        }

        await _animation.TranslateAsync(0, GetOffscreenOffset(), AnimationDuration);
        // Hide runs only after the slide ends, which leaves the container offset beyond the edge
        // until the next show slides it back.
        Hide();
    }

    /// <summary>
    /// 贴左边时向左移出，否则向右移出。
    /// </summary>
    private double GetOffscreenOffset() => HorizontalAlignment == HorizontalAlignment.Left ? -Width : Width;

    private void RootContainer_OnTapped(object? sender, TappedEventArgs e)
    {
        Click?.Invoke(this, EventArgs.Empty);
    }
}
