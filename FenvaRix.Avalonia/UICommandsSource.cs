namespace FenvaRix.Avalonia;

/// <summary>
/// UI 命令来源
/// </summary>
public static class UICommandsSource
{
    /// <summary>
    /// 从点击重新检测按钮开始
    /// </summary>
    public const string ClickRecheckButton = nameof(ClickRecheckButton);

    /// <summary>
    /// 从扫码开始
    /// </summary>
    public const string StartFromQrCode = nameof(StartFromQrCode);

    /// <summary>
    /// 从点击按钮开始
    /// </summary>
    public const string StartFromClickButton = nameof(StartFromClickButton);

    /// <summary>
    /// 从点击按钮结束
    /// </summary>
    public const string StopFromClickButton = nameof(StopFromClickButton);

    /// <summary>
    /// 从超时结束
    /// </summary>
    public const string StopFromTimeout = nameof(StopFromTimeout);
}
