namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 服务类型常量，定义各种服务类型的字符串常量
/// </summary>
public static class ServiceEndPointType
{
    /// <summary>
    /// 安卓一体机服务类型
    /// </summary>
    public const string DF15ServiceType = "_edgeBox._tcp.";

    /// <summary>
    /// DF16服务类型
    /// </summary>
    public const string DF16ServiceType = "_edgeBox-df16._tcp.";

    /// <summary>
    /// NorvavanInsight服务类型
    /// </summary>
    public const string NorvavanInsightServiceType = "_norvavanInsight._tcp.";

    /// <summary>
    /// 媒体代理服务类型
    /// </summary>
    public const string MediaProxyServiceType = "_edgeBox-media._tcp.";

    /// <summary>
    /// 边缘服务类型
    /// </summary>
    public const string AgentServiceType = "_edgeBoxAgent._tcp.";

    /// <summary>
    /// 摄像头服务类型
    /// </summary>
    public const string CameraServiceType = "_camera._tcp.";
}
