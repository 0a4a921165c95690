/*
 * Base IPC payload carrying a trace id and a timestamp, serialized by System.Text.Json under
 * camel-case names.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Ipc;

[IpcDataContract]
public class IpcDataContract
{
    /// <summary>
    /// 日志追踪Id，用于链路追踪
    /// </summary>
    [JsonPropertyName("traceId")]
    public string? TraceId { get; set; }

    /// <summary>
    /// 数据交互上一次更新时间戳
    /// </summary>
    [JsonPropertyName("timestamp")]
    public long Timestamp { get; set; }
}
