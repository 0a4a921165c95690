using System;
using System.Collections.Generic;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// Call Initialize before Refresh; EndPointsChanged fires when the discovered set changes.
/// </summary>
interface IServiceDiscoveryAgency : IDisposable
{
    /// <summary>
    /// 初始化服务
    /// </summary>
    void Initialize();

    /// <summary>
    /// 刷新服务
    /// </summary>
    void Refresh();

    /// <summary>
    /// 获取所有发现的服务点
    /// </summary>
    IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints();

    /// <summary>
    /// 发现服务点更新事件
    /// </summary>
    event EventHandler<ServiceEndPointsChangedEventArgs>? EndPointsChanged;
}
