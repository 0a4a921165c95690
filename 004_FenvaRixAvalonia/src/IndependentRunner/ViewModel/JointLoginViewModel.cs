using FenvaRix.Account;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 联合（SSO）登录的视图模型：本机已登录过的账号。
/// </summary>
public class JointLoginViewModel : ObservableObject
{
    private IList<VelsatecUserInfo>? _userInfos;
    private bool _isExceptionVisible;
    private string? _exceptionMessage;

    /// <summary>
    /// 本机可快速登录的账号。
    /// </summary>
    public IList<VelsatecUserInfo>? UserInfos
    {
        get => _userInfos;
        set => SetProperty(ref _userInfos, value);
    }

    /// <summary>
    /// 是否显示异常提示。
    /// </summary>
    public bool IsExceptionVisible
    {
        get => _isExceptionVisible;
        set => SetProperty(ref _isExceptionVisible, value);
    }

    /// <summary>
    /// 异常提示。
    /// </summary>
    public string? ExceptionMessage
    {
        get => _exceptionMessage;
        set => SetProperty(ref _exceptionMessage, value);
    }

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        UserInfos = null;
        IsExceptionVisible = false;
        ExceptionMessage = null;
    }
}
