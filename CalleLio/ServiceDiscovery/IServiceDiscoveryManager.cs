using System.Runtime.CompilerServices;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// Initialize must run before the discovery queries, and Dispose should stop discovery and release
/// its resources.
/// </summary>
public interface IServiceDiscoveryManager : IDisposable
{
    /// <summary>
    /// 发布/删除服务
    /// </summary>
    event EventHandler<ServiceEndPointsChangedEventArgs>? ServiceEndPointsChanged;

    /// <summary>
    /// 完整的初始化服务发现管理器
    /// </summary>
    void Initialize();

    /// <summary>
    /// 获取发现的所有服务
    /// </summary>
    /// <param name="caller"></param>
    /// <returns>发现的所有服务</returns>
    IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints([CallerMemberName] string? caller = null);

    /// <summary>
    /// 获取DF16的CamersNorvavanCamera信息
    /// </summary>
    /// <param name="df16ServiceItem"></param>
    /// <returns></returns>
    Task<IReadOnlyList<ServiceEndPoint>> GetDF16CameraInfosAsync(ServiceEndPoint df16ServiceItem);
}
