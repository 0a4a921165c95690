namespace FenvaRix.Avalonia;

/// <summary>
/// 卡片图片类型
/// </summary>
public enum StyledCardImageType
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
