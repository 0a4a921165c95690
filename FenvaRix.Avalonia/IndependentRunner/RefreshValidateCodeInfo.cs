namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 刷新验证码信息。
/// </summary>
public class RefreshValidateCodeInfo
{
    /// <summary>
    /// HTTP 请求用户名参数。
    /// </summary>
    public required string UserName { get; init; }

    /// <summary>
    /// HTTP 请求截图参数。
    /// </summary>
    public required string Capture { get; init; }
}
