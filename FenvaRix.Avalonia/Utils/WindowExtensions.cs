/*
 * Helpers that place windows inside a screen's working area in device pixels. SafeGetScreen falls
 * back from the window's own screen to the primary screen and then the first screen.
 * BugfixGetWorkingArea uses the full screen bounds when the working area is empty. The alignment
 * and clamping methods turn window.Bounds, which are in device-independent units, into pixels with
 * a scaling factor before placing the window against that area. WatchActivationChanged debounces
 * Activated and Deactivated so the callback fires once, 300 ms after the last change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform;
using Avalonia.Threading;
using Sytazo.GurnetUi.Controls;

namespace FenvaRix.Avalonia.Utils;

/// <summary>
/// 窗口与屏幕位置的辅助方法
/// </summary>
public static class WindowExtensions
{
    /// <summary>
    /// 激活状态改变后，等待此时长再通知，以免来回切换时重复通知
    /// </summary>
    private static readonly TimeSpan ActivationChangedDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// 获取窗口所在的屏幕；找不到时取主屏幕或第一个屏幕
    /// </summary>
    public static Screen SafeGetScreen(this Window window)
    {
        // All[0] is reached only when neither the window's own screen nor a primary screen is
        // reported.
        return window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary ?? window.Screens.All[0];
    }

    /// <summary>
    /// 获取屏幕的工作区；工作区为空时（部分平台取不到）用整个屏幕
    /// </summary>
    public static PixelRect BugfixGetWorkingArea(this Screen screen)
    {
        return screen.WorkingArea.Width > 0 && screen.WorkingArea.Height > 0 ? screen.WorkingArea : screen.Bounds;
    }

    /// <summary>
    /// 计算窗口贴靠工作区一侧（左、右，其余为居中）并垂直居中时的像素位置
    /// </summary>
    public static PixelPoint CalculateAlignedPosition(this Window window, Screen screen, HorizontalAlignment alignment)
    {
        var workingArea = screen.BugfixGetWorkingArea();
        // Bounds are in device-independent units; at Scaling 1.5 a 400×300 window becomes 600×450
        // pixels.
        var size = PixelSize.FromSize(window.Bounds.Size, screen.Scaling);
        // With a working area at X 0 and 1920 wide and a window 600 wide: Left gives 0, Right
        // gives 1320 and center gives 660.
        var x = alignment switch
        {
            HorizontalAlignment.Left => workingArea.X,
            HorizontalAlignment.Right => workingArea.Right - size.Width,
            _ => workingArea.X + (workingArea.Width - size.Width) / 2,
        };
        // Vertically centered with integer division, which rounds down: an area 1040 high with a
        // window 450 high gives 295 below the area's top.
        return new PixelPoint(x, workingArea.Y + (workingArea.Height - size.Height) / 2);
    }

    /// <summary>
    /// 把窗口顶部的像素纵坐标限制在工作区内，使整个窗口在工作区的高度范围之内
    /// </summary>
    public static int CalculateAlignedPositionYByRelativeY(this Window window, Screen screen, int y)
    {
        var workingArea = screen.BugfixGetWorkingArea();
        var height = PixelSize.FromSize(window.Bounds.Size, screen.Scaling).Height;
        // Math.Clamp throws when its minimum exceeds its maximum, so Math.Max keeps the upper
        // bound at least the area top; a window taller than the area is pinned to the top.
        // Example: area 0–1040, height 450, y 800 gives 590.
        return Math.Clamp(y, workingArea.Y, Math.Max(workingArea.Y, workingArea.Bottom - height));
    }

    /// <summary>
    /// 把窗口移回所在屏幕的工作区内
    /// </summary>
    public static void CorrectScreenMargin(this Window window)
    {
        var workingArea = window.SafeGetScreen().BugfixGetWorkingArea();
        // Uses the window's RenderScaling for the size, then clamps both axes the same way as
        // CalculateAlignedPositionYByRelativeY.
        var size = PixelSize.FromSize(window.Bounds.Size, window.RenderScaling);
        window.Position = new PixelPoint(
            Math.Clamp(window.Position.X, workingArea.X, Math.Max(workingArea.X, workingArea.Right - size.Width)),
            Math.Clamp(window.Position.Y, workingArea.Y, Math.Max(workingArea.Y, workingArea.Bottom - size.Height)));
    }

    /// <summary>
    /// 监听窗口的激活状态：激活或失活后延迟 <see cref="ActivationChangedDelay"/> 再以当时的状态通知
    /// </summary>
    /// <param name="window">窗口</param>
    /// <param name="onActivationChanged">参数为窗口是否激活</param>
    public static void WatchActivationChanged(this Window window, Action<bool> onActivationChanged)
    {
        // Both handlers share this variable, so each event cancels the timer left by the one
        // before it.
        IDisposable? pending = null;
        window.Activated += (_, _) => Delay();
        window.Deactivated += (_, _) => Delay();

        void Delay()
        {
            pending?.Dispose();
            // IsActive is read when the timer fires, not when the event arrives, so a quick
            // deactivate-then-activate within 300 ms reports a single true.
            pending = DispatcherTimer.RunOnce(() => onActivationChanged(window.IsActive), ActivationChangedDelay);
        }
    }

    /// <summary>
    /// 获取控件所在的窗口
    /// </summary>
    public static Window GetTopLevelWindow(this Control control)
    {
        // Precondition: the control's top level must be a Window for the cast to succeed.
        return (Window)TopLevel.GetTopLevel(control)!;
    }

    /// <summary>
    /// 需要兼容 Win7 时去掉阴影容器留给阴影的边距（Win7 不支持透明窗口，阴影会显示为黑边）
    /// </summary>
    public static void HideShadowContainerOnWin7(this ShadowContainer container)
    {
        if (OperatingSystemExtension.IsNeedCompatibleWin7())
        {
            // Padding 0 removes the margin around the content kept for the shadow, leaving no
            // black edge.
            container.Padding = new Thickness(0);
        }
    }
}
