using CalleLio.Account;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 开始课堂录制命令的参数。
/// </summary>
public class StartClassRecordCommandArgs
{
    /// <summary>
    /// 开课的账户。
    /// </summary>
    public AccountInfo? AccountInfo { get; init; }

    /// <summary>
    /// 开课的来源（<see cref="UICommandsSource"/>）。
    /// </summary>
    public string? Source { get; init; }
}
