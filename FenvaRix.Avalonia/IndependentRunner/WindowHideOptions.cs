namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 录制主窗口显示或隐藏的选项。
/// </summary>
public class WindowHideOptions
{
    /// <summary>
    /// 动画时长；为 null 时使用默认时长。
    /// </summary>
    public TimeSpan? AnimationDuration { get; init; }
}
