using System.Text.Json.Serialization;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Garvifen;

/// <summary>
/// The CCS agent of an edge box, taken from its discovered agent service.
/// </summary>
public class CCSAgentInfo
{
    private readonly ServiceEndPoint _serviceEndPoint;

    private CCSAgentInfo(ServiceEndPoint serviceEndPoint)
    {
        _serviceEndPoint = serviceEndPoint;
    }

    /// <summary>
    /// 代理地址
    /// </summary>
    [JsonPropertyName("host")]
    public string? Host => _serviceEndPoint.HostInfo.Address ?? _serviceEndPoint.HostInfo.Host;

    /// <summary>
    /// 代理端口
    /// </summary>
    [JsonPropertyName("port")]
    public int Port => _serviceEndPoint.HostInfo.Port;

    /// <summary>
    /// 代理序列号
    /// </summary>
    [JsonPropertyName("sn")]
    public string? Sn => _serviceEndPoint.GetSn();

    /// <summary>
    /// 边缘盒子序列号
    /// </summary>
    [JsonPropertyName("msn")]
    public string? Msn => _serviceEndPoint.GetMsn();

    /// <summary>
    /// Null when no agent service was found.
    /// </summary>
    public static CCSAgentInfo? Create(ServiceEndPoint? serviceEndPoint)
    {
        return serviceEndPoint == null ? null : new CCSAgentInfo(serviceEndPoint);
    }

    /// <summary>
    /// 代理服务地址
    /// </summary>
    public Uri GetServiceUri() => _serviceEndPoint.GetServiceUri();
}
