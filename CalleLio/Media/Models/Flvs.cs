using System.Text.Json.Serialization;

namespace CalleLio.Media.Models;

/// <summary>
/// An http-flv stream forwarded by the edge media proxy; the host is the proxy's own address.
/// </summary>
public class Flvs
{
    [JsonPropertyName("port")]
    public int Port { get; set; }

    /// <summary>
    /// 流路径（不含开头的 /）
    /// </summary>
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}
