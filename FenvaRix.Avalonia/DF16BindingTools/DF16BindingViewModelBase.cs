/*
 * Holds the observable state shared by the DF16 binding screens: the device id, the bound DF16
 * MSN, one visibility flag per screen and a network error message. Each setter goes through
 * SetProperty, which raises a change notification only when the new value differs from the stored
 * one. Reset returns the identity values and every screen flag to the initial state, and derived
 * view models override it to clear their own extra flags as well.
 */
using System.Runtime.CompilerServices;
using AsyncImageLoader;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.DF16BindingTools;

internal abstract class DF16BindingViewModelBase : ObservableObject
{
    #region 属性

    /// <summary>
    /// Shows the loading indicator; Reset does not touch it, so it keeps its value across a reset.
    /// </summary>
    private bool _isLoadingVisible;
    public bool IsLoadingVisible
    {
        get => _isLoadingVisible;
        set=>SetProperty(ref _isLoadingVisible, value);
    }

    private string? _deviceId;
    private string? _boundDF16Msn;

    /// <summary>
    /// 绑定的DF16ms
    /// </summary>
    public string? BoundDF16Msn
    {
        get => _boundDF16Msn;
        set => SetProperty(ref _boundDF16Msn, value);
    }
    /// <summary>
    /// 持有的 DeviceId
    /// </summary>
    public string? DeviceId
    {
        get => _deviceId;
        set => SetProperty(ref _deviceId, value);
    }

    /// <summary>
    /// Backs IsVelsatecServiceExceptionVisible, which shows the service exception screen.
    /// </summary>
    private bool _isVelsatecServiceExceptionVisible;

    private bool _isUnboundViewVisible;
    private bool _isInputBindingViewVisible;
    private bool _isNetworkExceptionViewVisible;


    /// <summary>
    /// Text shown with the network exception screen; Reset sets it to an empty string instead of
    /// null.
    /// </summary>
    private string? _networkExceptionMessage;
    private bool _isNeedUnbindingHintViewVisible;
    private bool _isUnbindingConfirmationViewVisible;


    /// <summary>
    /// 输入绑定信息界面可见性
    /// </summary>
    public bool IsInputBindingViewVisible
    {
        get => _isInputBindingViewVisible;
        set => SetProperty(ref _isInputBindingViewVisible, value);
    }
    /// <summary>
    /// 未绑定界面可见性
    /// </summary>
    public bool IsUnboundViewVisible
    {
        get => _isUnboundViewVisible;
        set => SetProperty(ref _isUnboundViewVisible, value);
    }
    /// <summary>
    /// 网络异常界面可见性
    /// </summary>
    public bool IsNetworkExceptionViewVisible { get => _isNetworkExceptionViewVisible;
        set => SetProperty(ref _isNetworkExceptionViewVisible, value);
    }

    /// <summary>
    /// 网络异常信息文本
    /// </summary>
    public string? NetworkExceptionMessage { get => _networkExceptionMessage;
        set => SetProperty(ref _networkExceptionMessage, value);
    }

    /// <summary>
    /// 服务异常界面可见性
    /// </summary>
    public bool IsVelsatecServiceExceptionVisible {
        get => _isVelsatecServiceExceptionVisible;
        set => SetProperty(ref _isVelsatecServiceExceptionVisible, value);
    }
    /// <summary>
    /// 需要解绑提示界面可见性
    /// </summary>
    public bool IsNeedUnbindingHintViewVisible {
        get => _isNeedUnbindingHintViewVisible;
        set => SetProperty(ref _isNeedUnbindingHintViewVisible, value);
    }
    /// <summary>
    /// 解绑确认界面可见性
    /// </summary>
    public bool IsUnbindingConfirmationViewVisible
    {
        get => _isUnbindingConfirmationViewVisible;
        set=>SetProperty(ref _isUnbindingConfirmationViewVisible, value);
    }

    private bool _isUnbindingSuccessViewVisible;
    /// <summary>
    /// 解绑成功界面可见性
    /// </summary>
    public bool IsUnbindingSuccessViewVisible
    {
        get => _isUnbindingSuccessViewVisible;
        set => SetProperty(ref _isUnbindingSuccessViewVisible, value);
    }
    #endregion

    /// <summary>
    /// UI复位为初始态
    /// </summary>
    public virtual void Reset()
    {
        // Each assignment raises a notification only if the value was not already the reset value.
        DeviceId = null;
        BoundDF16Msn = null;
        IsUnboundViewVisible = false;
        IsInputBindingViewVisible = false;
        IsNetworkExceptionViewVisible = false;
        IsVelsatecServiceExceptionVisible = false;
        IsNeedUnbindingHintViewVisible = false;
        IsUnbindingConfirmationViewVisible = false;
        IsUnbindingSuccessViewVisible = false;
        // Unlike DeviceId and BoundDF16Msn, the message is reset to an empty string rather than
        // null.
        NetworkExceptionMessage = string.Empty;
    }
}
