namespace FenvaRix.Avalonia.IndependentRunner.Converters;

/// <summary>
/// 卡片图标类型
/// </summary>
public enum StatusIconType
{
    /// <summary>
    /// 无
    /// </summary>
    None,

    /// <summary>
    /// 成功
    /// </summary>
    Success,

    /// <summary>
    /// 警告
    /// </summary>
    Warning,

    /// <summary>
    /// 错误
    /// </summary>
    Error,
}
