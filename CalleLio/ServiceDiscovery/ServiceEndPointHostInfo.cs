using System.Text.Json.Serialization;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 服务实例点的主机名、地址和端口
/// </summary>
public class ServiceEndPointHostInfo
{
    [JsonPropertyName("host")]
    public string? Host { get; set; }

    /// <summary>
    /// 地址优先于主机名使用
    /// </summary>
    [JsonPropertyName("address")]
    public string? Address { get; set; }

    /// <summary>
    /// 0 表示没有端口
    /// </summary>
    [JsonPropertyName("port")]
    public int Port { get; set; }
}

/// <summary>
/// 服务实例点的一个属性（来自 TXT 记录）
/// </summary>
public class ServiceEndPointProperty
{
    [JsonPropertyName("key")]
    public string? Key { get; set; }

    [JsonPropertyName("value")]
    public string? Value { get; set; }
}
