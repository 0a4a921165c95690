using System.Text.Json.Serialization;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 一条 DNS-SD 服务记录，mDNS 发现的、云端下发的和上报给云端的服务都使用这个形式
/// </summary>
public class DnsServiceInfo
{
    /// <summary>
    /// 实例名称，不带服务类型，如 "box1"
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// 服务类型，如 "_edgeBox._tcp."
    /// </summary>
    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("domain")]
    public string? Domain { get; set; }

    /// <summary>
    /// SRV 记录的目标主机名
    /// </summary>
    [JsonPropertyName("host")]
    public string? Host { get; set; }

    [JsonPropertyName("port")]
    public string? Port { get; set; }

    [JsonPropertyName("fullName")]
    public string? FullName { get; set; }

    [JsonPropertyName("hostInfo")]
    public DnsServiceHostInfo? HostInfo { get; set; }

    /// <summary>
    /// TXT 记录中的键值对
    /// </summary>
    [JsonPropertyName("properties")]
    public List<DnsServicePropertyInfo> Properties { get; set; } = new();
}

/// <summary>
/// 服务主机的名称和 IPv4 地址（A 记录）
/// </summary>
public class DnsServiceHostInfo
{
    [JsonPropertyName("host")]
    public string? Host { get; set; }

    [JsonPropertyName("address")]
    public string? Address { get; set; }
}

/// <summary>
/// TXT 记录中的一个键值对
/// </summary>
public class DnsServicePropertyInfo
{
    [JsonPropertyName("key")]
    public string? Key { get; set; }

    [JsonPropertyName("value")]
    public string? Value { get; set; }
}
