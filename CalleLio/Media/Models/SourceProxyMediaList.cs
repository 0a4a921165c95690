using System.Text.Json.Serialization;

namespace CalleLio.Media.Models;

/// <summary>
/// One source stream the edge media proxy is asked to forward.
/// </summary>
public class SourceProxyMediaList
{
    /// <summary>
    /// 转发协议类型，如 rtsps
    /// </summary>
    [JsonPropertyName("proxyType")]
    public IList<string>? ProxyType { get; set; }

    /// <summary>
    /// 源流地址
    /// </summary>
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}
