namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 检查验证码信息。
/// </summary>
public class CheckVerificationCodeInfo
{
    /// <summary>
    /// 用户名。
    /// </summary>
    public required string UserName { get; init; }

    /// <summary>
    /// HTTP 请求验证码参数。
    /// </summary>
    public required string ValidateCode { get; init; }
}
