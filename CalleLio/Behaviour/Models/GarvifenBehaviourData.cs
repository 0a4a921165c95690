/*
 * Payload of a page-usage business point, serialized with snake_case names. Timestamp is left out
 * of the JSON and is sent separately as the report's start time.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Behaviour.Models;

public class GarvifenBehaviourData
{
    /// <summary>
    /// Holds the local Unix-millisecond switch time until the report, when it is replaced by the
    /// converted server time.
    /// </summary>
    [JsonIgnore]
    public long Timestamp { get; set; }
    
    /// <summary>
    /// 课件版本
    /// </summary>
    [JsonPropertyName("courseware_version")]
    public int Version { get; set; }

    /// <summary>
    /// 课件ID
    /// </summary>
    [JsonPropertyName("courseware_id")]
    public string CoursewareId { get; set; } = null!;
    
    /// <summary>
    /// 课件名称
    /// </summary>
    [JsonPropertyName("courseware_name")]
    public string CoursewareName { get; set; } = null!;
    
    /// <summary>
    /// 页码
    /// </summary>
    [JsonPropertyName("page_no")]
    public int PageNumber { get; set; }

    /// <summary>
    /// 当前切页使用时长
    /// </summary>
    [JsonPropertyName("use_duration")]
    public long UseDuration { get; set; }
}
