/*
 * Bindable state for the view shared by registration and password reset: which mode and step is
 * shown, the input warnings, and the resend button for the SMS code with its countdown.
 * StartRefreshValidateCodeTimer runs a 60-second async countdown while the button is hidden. Each
 * start and each Reset increments _timerVersion, so an earlier loop sees the mismatch after its
 * next delay and exits without touching the button. Reset also zeroes the remaining time and shows
 * the button again, returning the view to the first step in password-reset mode.
 */
namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 注册新账号与找回密码（共用一个视图）的视图模型：第一步手机号、图片验证码与短信验证码，第二步设置密码。
/// </summary>
public class RegisterViewModel : LoginPartViewModel
{
    private bool _isViewVisible;
    private bool _isRegisterNewAccount;
    private bool _isFirstStepView = true;
    private bool _isUsernameInputBoxWarningVisible;
    private bool _isCaptureInputBoxWarningVisible;
    private bool _isRefreshValidateCodeLoadingVisible;
    private bool _isRefreshValidateCodeButtonVisible = true;
    /// <summary>
    /// Stays 0 while no countdown is running.
    /// </summary>
    private int _refreshValidateCodeRemainingTime;

    /// <summary>
    /// 重新获取短信验证码的间隔（秒）。
    /// </summary>
    private const int RefreshValidateCodeInterval = 60;

    /// <summary>
    /// 每次开始倒计时或重置时加一，使之前的倒计时停止。
    /// </summary>
    private int _timerVersion;

    /// <summary>
    /// 视图是否显示。
    /// </summary>
    public bool IsViewVisible
    {
        get => _isViewVisible;
        set => SetProperty(ref _isViewVisible, value);
    }

    /// <summary>
    /// 是注册新账号（true）还是找回密码（false）。
    /// </summary>
    public bool IsRegisterNewAccount
    {
        get => _isRegisterNewAccount;
        set => SetProperty(ref _isRegisterNewAccount, value);
    }

    /// <summary>
    /// 是否处于第一步（校验手机）。
    /// </summary>
    public bool IsFirstStepView
    {
        get => _isFirstStepView;
        set => SetProperty(ref _isFirstStepView, value);
    }

    /// <summary>
    /// 手机号输入框是否显示警告。
    /// </summary>
    public bool IsUsernameInputBoxWarningVisible
    {
        get => _isUsernameInputBoxWarningVisible;
        set => SetProperty(ref _isUsernameInputBoxWarningVisible, value);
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
    /// 是否正在请求发送短信验证码。
    /// </summary>
    public bool IsRefreshValidateCodeLoadingVisible
    {
        get => _isRefreshValidateCodeLoadingVisible;
        set => SetProperty(ref _isRefreshValidateCodeLoadingVisible, value);
    }

    /// <summary>
    /// “获取验证码”按钮是否显示（否则显示重新获取的倒计时）。
    /// </summary>
    public bool IsRefreshValidateCodeButtonVisible
    {
        get => _isRefreshValidateCodeButtonVisible;
        set => SetProperty(ref _isRefreshValidateCodeButtonVisible, value);
    }

    /// <summary>
    /// 可重新获取短信验证码前剩余的秒数。
    /// </summary>
    public int RefreshValidateCodeRemainingTime
    {
        get => _refreshValidateCodeRemainingTime;
        set => SetProperty(ref _refreshValidateCodeRemainingTime, value);
    }

    /// <summary>
    /// 清除输入框的警告与异常提示。
    /// </summary>
    public void ClearInputWarningState()
    {
        IsUsernameInputBoxWarningVisible = false;
        IsCaptureInputBoxWarningVisible = false;
        // Hides the exception prompt but keeps ExceptionMessage; Reset clears the text separately.
        IsExceptionVisible = false;
    }

    /// <summary>
    /// 开始重新获取短信验证码的倒计时：隐藏按钮，每秒减少 <see cref="RefreshValidateCodeRemainingTime"/>，
    /// 到 0（或被置为 0）时再显示按钮。
    /// </summary>
    public async void StartRefreshValidateCodeTimer()
    {
        // The captured number marks this loop as the current one; a later start or Reset makes it
        // stale.
        int timerVersion = ++_timerVersion;
        IsRefreshValidateCodeButtonVisible = false;
        // With an interval of 60, the button stays hidden for 60 one-second ticks, e.g. 60, 59, …
        // 1, 0.
        RefreshValidateCodeRemainingTime = RefreshValidateCodeInterval;
        while (RefreshValidateCodeRemainingTime > 0)
        {
            await Task.Delay(1000);
            // When another start or Reset ran during the delay, this loop returns at once; without
            // the check two loops would both decrement, or a stale loop would show the button
            // during a newer countdown.
            if (timerVersion != _timerVersion) return;
            // Checked again because other code may have set the value to 0 during the delay; that
            // ends the loop at 0 instead of going to -1.
            if (RefreshValidateCodeRemainingTime > 0) RefreshValidateCodeRemainingTime--;
        }

        // Reached only by the current loop after the count hits 0, either by ticking down or by
        // being set to 0.
        IsRefreshValidateCodeButtonVisible = true;
    }

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        // Incremented first so a countdown still waiting in Task.Delay returns without changing
        // any property after the reset.
        _timerVersion++;
        IsViewVisible = false;
        IsRegisterNewAccount = false;
        IsFirstStepView = true;
        ClearInputWarningState();
        ExceptionMessage = null;
        // Clears any pending send-request indicator so a reopened view starts idle.
        IsRefreshValidateCodeLoadingVisible = false;
        IsRefreshValidateCodeButtonVisible = true;
        RefreshValidateCodeRemainingTime = 0;
    }
}
