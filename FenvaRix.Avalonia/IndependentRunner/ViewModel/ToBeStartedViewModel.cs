/*
 * Bindable state for the view shown while waiting for the class to start. It tracks whether the
 * view is visible, a status icon and message, and flags that choose between the status and a
 * report tip in its regular or new-user form. A further flag shows a hint with the app's QR code.
 * Each property raises change notices through ObservableObject's SetProperty, so bound controls
 * update only on real changes. Reset hides the view, sets the icon to StatusIconType.None, clears
 * the message and turns every tip flag off.
 */
using FenvaRix.Avalonia.IndependentRunner.Converters;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 待开课视图的视图模型：状态、课后查看报告的提示与 APP 二维码提示。
/// </summary>
public class ToBeStartedViewModel : ObservableObject
{
    private bool _isToBeStartedViewVisible;
    private StatusIconType _statusIconType;
    private string? _statusMessage;
    private bool _isReportTipsVisible;
    /// <summary>
    /// Stays false after Reset, so the regular report tip is chosen until this is set again.
    /// </summary>
    private bool _isUseNewUserReportTips;
    private bool _isAppQrCodeHintVisible;

    /// <summary>
    /// 待开课视图是否显示。
    /// </summary>
    public bool IsToBeStartedViewVisible
    {
        get => _isToBeStartedViewVisible;
        set => SetProperty(ref _isToBeStartedViewVisible, value);
    }

    /// <summary>
    /// 状态图标。
    /// </summary>
    public StatusIconType StatusIconType
    {
        get => _statusIconType;
        set => SetProperty(ref _statusIconType, value);
    }

    /// <summary>
    /// 状态消息。
    /// </summary>
    public string? StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// 是否显示课后查看报告的提示（代替状态）。
    /// </summary>
    public bool IsReportTipsVisible
    {
        get => _isReportTipsVisible;
        set => SetProperty(ref _isReportTipsVisible, value);
    }

    /// <summary>
    /// 是否使用新用户的报告提示（扫码下载 APP 查看报告）。
    /// </summary>
    public bool IsUseNewUserReportTips
    {
        get => _isUseNewUserReportTips;
        set => SetProperty(ref _isUseNewUserReportTips, value);
    }

    /// <summary>
    /// APP 二维码提示是否显示。
    /// </summary>
    public bool IsAppQrCodeHintVisible
    {
        get => _isAppQrCodeHintVisible;
        set => SetProperty(ref _isAppQrCodeHintVisible, value);
    }

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        // Reset sets all six properties this class declares; a new property needs its own line
        // here, or its value would carry over into the next wait.
        IsToBeStartedViewVisible = false;
        StatusIconType = StatusIconType.None;
        StatusMessage = null;
        IsReportTipsVisible = false;
        IsUseNewUserReportTips = false;
        IsAppQrCodeHintVisible = false;
    }
}
