namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 结束课堂录制命令的参数。
/// </summary>
public class StopClassRecordCommandArgs
{
    /// <summary>
    /// 结束后启动器窗口是否以最小化状态显示。
    /// </summary>
    public bool IsLauncherWindowMinimized { get; init; }

    /// <summary>
    /// 结束的来源（<see cref="UICommandsSource"/>）。
    /// </summary>
    public string? Source { get; init; }
}
