using System.Text.Json.Serialization;

namespace CalleLio.Media.Models;

/// <summary>
/// The edge media proxy's answer for one source stream: a code (0 is success) and the forwarded addresses.
/// </summary>
public class ProxyMediaList
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    /// <summary>
    /// 源流地址，与请求中的 url 相同
    /// </summary>
    [JsonPropertyName("sourceUrl")]
    public string? SourceUrl { get; set; }

    /// <summary>
    /// rtsps 转发流
    /// </summary>
    [JsonPropertyName("rtsps")]
    public Rtsps? Rtsps { get; set; }

    /// <summary>
    /// flv 转发流
    /// </summary>
    [JsonPropertyName("flvs")]
    public Flvs? Flvs { get; set; }
}
