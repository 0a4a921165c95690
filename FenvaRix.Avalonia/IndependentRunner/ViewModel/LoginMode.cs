namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 登录模式
/// </summary>
public enum LoginMode
{
    /// <summary>
    /// 扫码登录
    /// </summary>
    QrCode,

    /// <summary>
    /// SSO 登录
    /// </summary>
    SSO,

    /// <summary>
    /// 密码登录
    /// </summary>
    Password
}
