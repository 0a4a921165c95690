using System.Collections.ObjectModel;

namespace FenvaRix.Avalonia.DF16BindingTools;

/// <summary>
/// View-model for the local binding flow: the bound box's online state, and the boxes found by a
/// search with their result views.
/// </summary>
internal class DF16LocalViewModel : DF16BindingViewModelBase
{
    private bool _isOnline;
    private bool _isSearchResultViewVisible;
    private bool _isSearchFailedViewVisible;
    private ObservableCollection<DF16Info>? _df16Infos;

    /// <summary>
    /// 绑定的DF16是否在线
    /// </summary>
    public bool IsOnline
    {
        get => _isOnline;
        set => SetProperty(ref _isOnline, value);
    }

    /// <summary>
    /// 搜索结果界面可见性
    /// </summary>
    public bool IsSearchResultViewVisible
    {
        get => _isSearchResultViewVisible;
        set => SetProperty(ref _isSearchResultViewVisible, value);
    }

    /// <summary>
    /// 搜索不到设备界面可见性
    /// </summary>
    public bool IsSearchFailedViewVisible
    {
        get => _isSearchFailedViewVisible;
        set => SetProperty(ref _isSearchFailedViewVisible, value);
    }

    /// <summary>
    /// 搜索到的DF16列表
    /// </summary>
    public ObservableCollection<DF16Info>? Df16Infos
    {
        get => _df16Infos;
        set => SetProperty(ref _df16Infos, value);
    }

    /// <summary>
    /// 选中准备绑定的DF16
    /// </summary>
    public DF16Info? SelectedDf16Info { get; set; }

    /// <summary>
    /// Clears the shared states first, then the local-only ones, so no view of this flow stays
    /// showing.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        IsOnline = false;
        IsSearchResultViewVisible = false;
        IsSearchFailedViewVisible = false;
        SelectedDf16Info = null;
    }
}
