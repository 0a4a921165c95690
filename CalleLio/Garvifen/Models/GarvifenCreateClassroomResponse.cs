/*
 * Reply data of the create call: the new class uid, which becomes the reporter's class id, and a
 * maximum duration in minutes.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

internal class GarvifenCreateClassroomResult
{
    /// <summary>
    ///     虚拟课堂ID
    /// </summary>
    [JsonPropertyName("virtualClassUid")]
    public string? VirtualClassUid { get; set; }

    /// <summary>
    ///     最大课堂持续时间（分钟）
    /// </summary>
    [JsonPropertyName("maxCourseDurationMinutes")]
    public int MaxDuration { get; set; }
}
