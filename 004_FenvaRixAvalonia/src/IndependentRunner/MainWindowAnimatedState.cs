namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// MainWindow的动画状态
/// </summary>
public enum MainWindowAnimatedState
{
    /// <summary>
    /// 保留不使用的状态
    /// </summary>
    Broken,

    /// <summary>
    /// 正在显示窗口
    /// </summary>
    Showing,

    /// <summary>
    /// 已显示窗口
    /// </summary>
    Shown,

    /// <summary>
    /// 正在隐藏窗口
    /// </summary>
    Hiding,

    /// <summary>
    /// 已隐藏窗口
    /// </summary>
    Hidden,
}
