/*
 * Holds the environment-check view state as observable properties. Each setter goes through
 * SetProperty, which raises a change notification only when the value actually changes. Reset puts
 * every property back to its default, so a new check starts from a hidden view with no result.
 */
using FenvaRix.Avalonia.IndependentRunner.Converters;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 环境检测视图的视图模型：检测结果及其状态图标。
/// </summary>
public class InitializeViewModel : ObservableObject
{
    private bool _isInitializedViewVisible;
    private bool _isEnvironmentCheckedResultViewVisible;
    private bool _isEnvironmentNormal;
    private bool _isEnvironmentUnavailable;
    private StatusIconType _environmentStatusIconType;
    private string? _environmentCheckedResult;

    /// <summary>
    /// 环境检测视图是否显示。
    /// </summary>
    public bool IsInitializedViewVisible
    {
        get => _isInitializedViewVisible;
        // Setting the same value again raises no notification, so bindings see nothing.
        set => SetProperty(ref _isInitializedViewVisible, value);
    }

    /// <summary>
    /// 检测结果（及“立即登录”“重新检测”）是否显示。
    /// </summary>
    public bool IsEnvironmentCheckedResultViewVisible
    {
        get => _isEnvironmentCheckedResultViewVisible;
        set => SetProperty(ref _isEnvironmentCheckedResultViewVisible, value);
    }

    /// <summary>
    /// 环境是否正常（正常时不显示“重新检测”）。
    /// </summary>
    public bool IsEnvironmentNormal
    {
        get => _isEnvironmentNormal;
        set => SetProperty(ref _isEnvironmentNormal, value);
    }

    /// <summary>
    /// 环境是否不可用（阻断性异常，此时不能登录）。
    /// </summary>
    public bool IsEnvironmentUnavailable
    {
        get => _isEnvironmentUnavailable;
        set => SetProperty(ref _isEnvironmentUnavailable, value);
    }

    /// <summary>
    /// 检测结果的状态图标。
    /// </summary>
    public StatusIconType EnvironmentStatusIconType
    {
        get => _environmentStatusIconType;
        set => SetProperty(ref _environmentStatusIconType, value);
    }

    /// <summary>
    /// 检测结果。
    /// </summary>
    public string? EnvironmentCheckedResult
    {
        get => _environmentCheckedResult;
        set => SetProperty(ref _environmentCheckedResult, value);
    }

    /// <summary>
    /// 重置为初始状态，清除上次的检测结果。
    /// </summary>
    public void Reset()
    {
        IsInitializedViewVisible = false;
        IsEnvironmentCheckedResultViewVisible = false;
        // Normal and Unavailable both false is the starting state, meaning neither a passed check
        // nor a blocking failure.
        IsEnvironmentNormal = false;
        IsEnvironmentUnavailable = false;
        // None makes StatusIconConverter return no image, so the icon disappears.
        EnvironmentStatusIconType = StatusIconType.None;
        EnvironmentCheckedResult = null;
    }
}
