namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 数值越小优先级越高
/// </summary>
public enum ServiceEndPointPriority
{
    /// 本机服务
    Local = 0,

    /// <summary>
    /// MDNS类的被发现服务
    /// </summary>
    MDNS = 10,

    /// <summary>
    /// 局域网服务，当前主要用于 DF16 路由器下挂 DF15 上报的服务
    /// </summary>
    LocalAreaNetwork = 11,

    /// <summary>
    /// 云端服务
    /// </summary>
    Cloud = 20
}
