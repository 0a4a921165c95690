/*
 * Observable state for the recording window: the account being recorded, elapsed seconds, and a
 * tick counter and hidden flag used to collapse the main window once, plus a health flag and its
 * message. It is built on CommunityToolkit's ObservableObject, so SetProperty raises
 * PropertyChanged only when a value actually changes. Reset sets every field back to the same
 * value its initializer gives, so a reset instance looks like a new one.
 */
using CalleLio.Account;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 录制中窗口的视图模型：账户、录制时长与健康状态。
/// </summary>
public class RecordingViewModel : ObservableObject
{
    private AccountInfo? _currentAccountInfo;
    private int _duration;
    private int _initialDuration;
    private bool _hasHidden;
    private bool _isHealth = true;
    /// <summary>
    /// A const may be used in a field initializer whatever its declaration order, so the message
    /// starts as the healthy text, matching _isHealth = true.
    /// </summary>
    private string? _message = HealthyMessage;

    /// <summary>
    /// 健康时显示的消息。
    /// </summary>
    private const string HealthyMessage = "数据采集中";

    /// <summary>
    /// 当前录制的账户。
    /// </summary>
    public AccountInfo? CurrentAccountInfo
    {
        get => _currentAccountInfo;
        set => SetProperty(ref _currentAccountInfo, value);
    }

    /// <summary>
    /// 录制时长（秒）。
    /// </summary>
    public int Duration
    {
        get => _duration;
        set => SetProperty(ref _duration, value);
    }

    /// <summary>
    /// 自上次重置以来的计时次数，用于首次自动收起主窗口。
    /// </summary>
    public int InitialDuration
    {
        get => _initialDuration;
        set => SetProperty(ref _initialDuration, value);
    }

    /// <summary>
    /// 主窗口是否已隐藏过。
    /// </summary>
    public bool HasHidden
    {
        get => _hasHidden;
        set => SetProperty(ref _hasHidden, value);
    }

    /// <summary>
    /// 录制是否健康。
    /// </summary>
    public bool IsHealth
    {
        get => _isHealth;
        set => SetProperty(ref _isHealth, value);
    }

    /// <summary>
    /// 健康状态的描述。
    /// </summary>
    public string? Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    /// <summary>
    /// 重置为新录制的初始状态。
    /// </summary>
    public void Reset()
    {
        CurrentAccountInfo = null;
        Duration = 0;
        // Zeroed with Duration so the next recording can collapse the main window again, together
        // with HasHidden going back to false.
        InitialDuration = 0;
        HasHidden = false;
        IsHealth = true;
        // The healthy text is restored alongside IsHealth = true so the flag and its description
        // never disagree after a reset.
        Message = HealthyMessage;
    }
}
