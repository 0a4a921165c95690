/*
 * Adds the list of accounts that can sign in quickly on this machine to the shared error state.
 * Reset clears both.
 */
using FenvaRix.Account;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 联合（SSO）登录的视图模型：本机已登录过的账号。
/// </summary>
public class JointLoginViewModel : LoginPartViewModel
{
    private IList<VelsatecUserInfo>? _userInfos;

    /// <summary>
    /// 本机可快速登录的账号。
    /// </summary>
    public IList<VelsatecUserInfo>? UserInfos
    {
        get => _userInfos;
        set => SetProperty(ref _userInfos, value);
    }

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        UserInfos = null;
        // Hiding the error and clearing its text together keeps a stale message from coming back.
        IsExceptionVisible = false;
        ExceptionMessage = null;
    }
}
