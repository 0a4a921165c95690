/*
 * Gathers the login screen state: visibility, the chosen login mode, the agreement box, the
 * sign-out hint, and one captcha's token, image, loading flag and retry flag. It also owns one
 * child view model for each login method, created once and exposed read-only. Reset returns the
 * screen to QR code mode with nothing agreed or loaded, then resets each child.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 登录视图的视图模型：登录方式及各方式的视图模型、协议勾选、图片验证码与退出登录提示。
/// </summary>
public class LoginViewModel : ObservableObject
{
    private bool _isLoginViewVisible;
    private LoginMode _loginMode;
    private bool _isAgreement;
    private bool _isExitAccountHintVisible;
    private string? _captureToken;
    private IImage? _captureImage;
    private bool _isCaptureLoadingVisible;
    private bool _isCaptureRetryButtonVisible;

    /// <summary>
    /// 登录视图是否显示。
    /// </summary>
    public bool IsLoginViewVisible
    {
        get => _isLoginViewVisible;
        set => SetProperty(ref _isLoginViewVisible, value);
    }

    /// <summary>
    /// 当前登录方式。
    /// </summary>
    public LoginMode LoginMode
    {
        // LoginModesToVisibilityConverter checks this value against a list of modes to decide
        // which panels show.
        get => _loginMode;
        set => SetProperty(ref _loginMode, value);
    }

    /// <summary>
    /// 是否已勾选同意服务协议和隐私政策。
    /// </summary>
    public bool IsAgreement
    {
        get => _isAgreement;
        set => SetProperty(ref _isAgreement, value);
    }

    /// <summary>
    /// 退出登录提示是否显示。
    /// </summary>
    public bool IsExitAccountHintVisible
    {
        get => _isExitAccountHintVisible;
        set => SetProperty(ref _isExitAccountHintVisible, value);
    }

    /// <summary>
    /// 当前图片验证码的 Key，与输入的验证码一起提交。
    /// </summary>
    public string? CaptureToken
    {
        // The token belongs to the image currently shown and should change whenever the image
        // does.
        get => _captureToken;
        set => SetProperty(ref _captureToken, value);
    }

    /// <summary>
    /// 图片验证码。
    /// </summary>
    public IImage? CaptureImage
    {
        get => _captureImage;
        set => SetProperty(ref _captureImage, value);
    }

    /// <summary>
    /// 图片验证码是否正在加载。
    /// </summary>
    public bool IsCaptureLoadingVisible
    {
        get => _isCaptureLoadingVisible;
        set => SetProperty(ref _isCaptureLoadingVisible, value);
    }

    /// <summary>
    /// 图片验证码加载失败时的“点击重试”是否显示。
    /// </summary>
    public bool IsCaptureRetryButtonVisible
    {
        get => _isCaptureRetryButtonVisible;
        set => SetProperty(ref _isCaptureRetryButtonVisible, value);
    }

    /// <summary>
    /// 扫码登录。
    /// </summary>
    public QrCodeLoginViewModel QrCodeLogin { get; } = new();

    /// <summary>
    /// 联合（SSO）登录。
    /// </summary>
    public JointLoginViewModel JointLogin { get; } = new();

    /// <summary>
    /// 账号密码登录。
    /// </summary>
    public PasswordLoginViewModel PasswordLogin { get; } = new();

    /// <summary>
    /// 注册新账号与找回密码。
    /// </summary>
    public RegisterViewModel Register { get; } = new();

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        IsLoginViewVisible = false;
        // After every reset the login mode is QR code.
        LoginMode = LoginMode.QrCode;
        // The agreement is cleared, so it must be ticked again after a reset.
        IsAgreement = false;
        IsExitAccountHintVisible = false;
        // The token and image are cleared together, so no token is left without its image.
        CaptureToken = null;
        CaptureImage = null;
        // With both captcha flags off, the captcha area shows neither the loading state nor the
        // retry button.
        IsCaptureLoadingVisible = false;
        IsCaptureRetryButtonVisible = false;
        // Children are reset after this object's own fields, and each one clears its own state and
        // error display.
        QrCodeLogin.Reset();
        JointLogin.Reset();
        PasswordLogin.Reset();
        Register.Reset();
    }
}
