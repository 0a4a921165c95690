/*
 * Base for the login view models, holding an error flag and an error message that are set
 * independently. JointLoginViewModel.Reset clears both.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 登录各部分（扫码、联合、密码、注册）共有的异常提示。
/// </summary>
public abstract class LoginPartViewModel : ObservableObject
{
    private bool _isExceptionVisible;
    private string? _exceptionMessage;

    /// <summary>
    /// 是否显示异常提示。
    /// </summary>
    public bool IsExceptionVisible
    {
        // The flag does not depend on the message, so a hidden error can still hold text.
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
}
