using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.HttpService;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace CalleLio.Garvifen;

/// <summary>
/// Reports one lesson event; only the generic Garvifen response comes back, with no typed data
/// field.
/// </summary>
internal class ReportBusinessPointRequest : HttpJsonRequest<GarvifenResponse>
{
    /// <summary>
    /// The event is bound to a lesson by the record UID in the path, while type, time and data
    /// travel in the body.
    /// </summary>
    public ReportBusinessPointRequest(string recordUid) : base($"/api/analyse/course/{recordUid}/businessPoint") {
        Method = HttpMethod.Post;
    }

    /// <summary>
    /// 事件数据（业务字段）
    /// <para>
    /// 语音识别模式 (ClassroomInfo.Mode == 0) 且事件为非课堂结束:
    /// <code>
    /// {
    ///     "current_time": 1741339326204,  // long
    ///     "record_chunks": [
    ///         {
    ///             "text": "我终于上完课了,一上午八个课时啊。",  // string
    ///             "type": "0", // int
    ///             "start_time": 1741339261813, // long
    ///             "raw": 0, // bool
    ///             "index": 0, // int
    ///         }
    ///     ]
    ///     "record_text": "我终于上完课了,一上午八个课时啊。" // record_chunks 合并后的文本
    ///     "start_time": 1741339217764, // 课堂阶段开始时间戳
    ///     "end_time": 1741339336265, // 课堂阶段结束时间戳
    /// }
    /// </code>
    /// </para>
    /// </summary>
    [JsonPropertyName("eventData")]
    public object EventData { get; set; }

    /// <summary>
    /// 事件发生时间戳
    /// <para>
    /// 当 EventType 为课堂开始或课堂结束时, 使用 System.DateTimeOffset 记录的时间戳<br/>
    /// 其他时间, 使用课堂开始计时的时间戳
    /// </para>
    /// </summary>
    [JsonPropertyName("eventTime")]
    public long EventStartTime { get; set; }

    /// <summary>
    /// 课堂事件
    /// <para>
    /// "CLASS_START" 课堂开始<br/>
    /// "HEALTH_STATUS" 状态检查<br/>
    /// "TEACHING_PROGRESS" 进度检查<br/>
    /// "CONSUMING_TIME" 打点数据计算<br/>
    /// "CLASS_EXIT" 退出课堂<br/>
    /// "CLASSROOM_END" 课堂结束
    /// </para>
    /// </summary>
    [JsonPropertyName("eventType")]
    public string EventType { get; set; }
}
