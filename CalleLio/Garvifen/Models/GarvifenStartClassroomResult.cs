/*
 * Reply data of the start call. In GarvifenLocalService only ServerTime is read from it, to set
 * the clock offset, and the parsed result is not returned.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

internal class GarvifenStartClassroomResult
{
    /// <summary>
    ///     虚拟课堂ID
    /// </summary>
    [JsonPropertyName("virtualClassUid")]
    public string? VirtualClassId { get; set; }

    /// <summary>
    ///     开始时间
    /// </summary>
    [JsonPropertyName("classStartTime")]
    public long ClassStartTime { get; set; }

    /// <summary>
    ///     服务器时间
    /// </summary>
    [JsonPropertyName("serverTime")]
    public long ServerTime { get; set; }
}
