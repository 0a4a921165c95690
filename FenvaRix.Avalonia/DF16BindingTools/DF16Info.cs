using CommunityToolkit.Mvvm.ComponentModel;
using CalleLio.ServiceDiscovery;

namespace FenvaRix.Avalonia.DF16BindingTools;

/// <summary>
/// 搜索到的一台DF16：它的服务项，是否被选中，以及是否已绑定其他场地
/// </summary>
internal class DF16Info(ServiceEndPoint item) : ObservableObject
{
    private bool _hasSelected;
    private bool _hasBound;

    /// <summary>
    /// DF16的服务项
    /// </summary>
    public ServiceEndPoint Item { get; } = item;

    /// <summary>
    /// DF16的MSN码
    /// </summary>
    public string? Msn { get; } = item.GetMsn();

    /// <summary>
    /// 是否被选中
    /// </summary>
    public bool HasSelected
    {
        get => _hasSelected;
        set => SetProperty(ref _hasSelected, value);
    }

    /// <summary>
    /// 是否已绑定场地
    /// </summary>
    public bool HasBound
    {
        get => _hasBound;
        set => SetProperty(ref _hasBound, value);
    }

    /// <summary>
    /// 已绑定场地的设备id
    /// </summary>
    public string? AssociatedDeviceId { get; set; }
}
