/*
 * Holds the bindable state of the username and password login form: a warning flag for each input
 * box, whether an image captcha is required, and the exception prompt inherited from
 * LoginPartViewModel. Reset first clears the three warnings through
 * ClearPasswordLoginInputWarningState. It then turns the captcha requirement off and hides and
 * empties the exception prompt, so the form returns to its first-shown state.
 */
namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 账号密码登录的视图模型：输入框警告、图片验证码与异常提示。
/// </summary>
public class PasswordLoginViewModel : LoginPartViewModel
{
    private bool _isUsernameInputBoxWarningVisible;
    private bool _isPasswordInputBoxWarningVisible;
    private bool _isCaptureInputBoxWarningVisible;
    /// <summary>
    /// Stays false until the service asks for a captcha; Reset is the only place in this class that
    /// turns it back off.
    /// </summary>
    private bool _isNeedPasswordLoginCapture;

    /// <summary>
    /// 账号输入框是否显示警告。
    /// </summary>
    public bool IsUsernameInputBoxWarningVisible
    {
        get => _isUsernameInputBoxWarningVisible;
        set => SetProperty(ref _isUsernameInputBoxWarningVisible, value);
    }

    /// <summary>
    /// 密码输入框是否显示警告。
    /// </summary>
    public bool IsPasswordInputBoxWarningVisible
    {
        get => _isPasswordInputBoxWarningVisible;
        set => SetProperty(ref _isPasswordInputBoxWarningVisible, value);
    }

    /// <summary>
    /// 图片验证码输入框是否显示警告。
    /// </summary>
    public bool IsCaptureInputBoxWarningVisible
    {
        get => _isCaptureInputBoxWarningVisible;
        set => SetProperty(ref _isCaptureInputBoxWarningVisible, value);
    }

    /// <summary>
    /// 登录是否需要图片验证码（服务要求后开启）。
    /// </summary>
    public bool IsNeedPasswordLoginCapture
    {
        get => _isNeedPasswordLoginCapture;
        set => SetProperty(ref _isNeedPasswordLoginCapture, value);
    }

    /// <summary>
    /// 清除所有输入框的警告。
    /// </summary>
    public void ClearPasswordLoginInputWarningState()
    {
        // The captcha requirement is left untouched here, so a form that needs a captcha keeps
        // that box after its warnings are cleared.
        IsUsernameInputBoxWarningVisible = false;
        IsPasswordInputBoxWarningVisible = false;
        IsCaptureInputBoxWarningVisible = false;
    }

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        ClearPasswordLoginInputWarningState();
        IsNeedPasswordLoginCapture = false;
        // Both exception members come from LoginPartViewModel; the message is emptied as well as
        // hidden so a later prompt cannot show old text.
        IsExceptionVisible = false;
        ExceptionMessage = null;
    }
}
