/*
 * Top view model for the launcher window. It holds the account and the loading-view state, and
 * owns one environment-check, one login and one to-be-started view model. These child instances
 * are created once and exposed as read-only properties. Reset clears its own state, then resets
 * each child in turn.
 */
using CalleLio.Account;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 启动器窗口的视图模型：当前账户、加载中视图，以及环境检测、登录与待开课视图的视图模型。
/// </summary>
public class LauncherViewModel : ObservableObject
{
    private AccountInfo? _currentAccountInfo;
    private bool _isLoadingViewVisible;
    private string? _loadingViewMessage;

    /// <summary>
    /// 当前登录的账户，未登录时为 null。
    /// </summary>
    public AccountInfo? CurrentAccountInfo
    {
        get => _currentAccountInfo;
        set => SetProperty(ref _currentAccountInfo, value);
    }

    /// <summary>
    /// 加载中视图是否显示。
    /// </summary>
    public bool IsLoadingViewVisible
    {
        // The visible flag and the message are separate, so the message can be set before the view
        // is shown.
        get => _isLoadingViewVisible;
        set => SetProperty(ref _isLoadingViewVisible, value);
    }

    /// <summary>
    /// 加载中视图的消息。
    /// </summary>
    public string? LoadingViewMessage
    {
        get => _loadingViewMessage;
        set => SetProperty(ref _loadingViewMessage, value);
    }

    /// <summary>
    /// 环境检测。
    /// </summary>
    public InitializeViewModel InitializeViewModel { get; } = new();

    /// <summary>
    /// 登录。
    /// </summary>
    public LoginViewModel LoginViewModel { get; } = new();

    /// <summary>
    /// 待开课。
    /// </summary>
    public ToBeStartedViewModel ToBeStartedViewModel { get; } = new();

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        CurrentAccountInfo = null;
        IsLoadingViewVisible = false;
        LoadingViewMessage = null;
        // Children are reset in place, not replaced, because the properties are get-only and
        // bindings hold these same objects.
        InitializeViewModel.Reset();
        LoginViewModel.Reset();
        ToBeStartedViewModel.Reset();
    }
}
