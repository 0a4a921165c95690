/*
 * Models for behaviour batches: a batch holds courseware info and a list of keyed entries whose
 * Argument is a JSON string read according to its key. Courseware info and entries carry both
 * Newtonsoft and System.Text.Json names, so they use the same camelCase names under either
 * serializer. The slide-switch payload has System.Text.Json names only, which match the
 * JsonSerializer calls that read and write it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using CalleLio.Ipc;

namespace CalleLio.Behaviour.Models;

/// <summary>
/// IsProactivelyAcquiredData is true only for data fetched by request at classroom start; the data
/// manager drops such batches once any batch has been accepted.
/// </summary>
public class ClassroomBehaviourAnalysisData
{
    /// <summary>
    /// 是否为主动获取的数据
    /// </summary>
    public bool IsProactivelyAcquiredData { get; set; }
    /// <summary>
    /// 课件信息
    /// </summary>
    public ClassroomCoursewareInfo CoursewareInfo { get; set; } = null!;

    /// <summary>
    /// 行为列表
    /// </summary>
    public IList<ClassroomBehaviourInfo> BehaviourInfos { get; set; } = null!;
}

public class ClassroomCoursewareInfo
{
    /// <summary>
    /// 签发版本
    /// </summary>
    [JsonProperty("version")]
    [JsonPropertyName("version")]
    public int Version { get; set; }
    
    /// <summary>
    /// 课件ID
    /// </summary>
    [JsonProperty("coursewareId")]
    [JsonPropertyName("coursewareId")]
    public string CoursewareId { get; set; } = null!;
    
    /// <summary>
    /// 课件名称
    /// </summary>
    [JsonProperty("coursewareName")]
    [JsonPropertyName("coursewareName")]
    public string CoursewareName { get; set; } = null!;
}

public class ClassroomBehaviourInfo
{
    /// <summary>
    /// Key is fixed at construction; Argument has a setter so the IPC service can replace it after
    /// shifting a timestamp.
    /// </summary>
    public ClassroomBehaviourInfo(string key, string argument)
    {
        Key = key;
        Argument = argument;
    }
    /// <summary>
    /// 行为键
    /// </summary>
    [JsonProperty("behaviourKey")]
    [JsonPropertyName("behaviourKey")]
    public string Key { get; }
    
    /// <summary>
    /// 行为数据，不同的行为对应的数据不一样
    /// </summary>
    [JsonProperty("behaviourArgument")]
    [JsonPropertyName("behaviourArgument")]
    public string Argument { get; set; }
}

/// <summary>
/// 页面切换行为数据。对应的Key值：SwitchSlide
/// </summary>
[IpcDataContract]
internal class ClassroomSwitchSlideInfo
{
    /// <summary>
    /// 操作时间戳
    /// </summary>
    [JsonPropertyName("timestamp")]
    public long Timestamp { get; set; }

    /// <summary>
    /// 新页码索引
    /// </summary>
    [JsonPropertyName("newSlideIndex")]
    public int NewSlideIndex { get; set; }

    /// <summary>
    /// 新页码稳定ID
    /// </summary>
    [JsonPropertyName("newSlideId")]
    public string? NewSlideId { get; set; }

    /// <summary>
    /// 旧页码索引
    /// </summary>
    [JsonPropertyName("oldSlideIndex")]
    public int OldSlideIndex { get; set; }

    /// <summary>
    /// 旧页码稳定ID
    /// </summary>
    [JsonPropertyName("oldSlideId")]
    public string? OldSlideId { get; set; }
}
