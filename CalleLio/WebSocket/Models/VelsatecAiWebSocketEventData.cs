using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// WebSocket 反馈事件的数据类型
/// </summary>
internal class VelsatecAiWebSocketEventData : VelsatecAiWebSocketNotifyData<VelsatecAiWebSocketEventParamsData>
{
}

/// <summary>
/// WebSocket 反馈事件兼容性的数据类型，现在这类接口仅仅保留给兼容旧版反馈事件。
/// 从服务版本 12.3.0.* 及之后的版本，均不应该再使用本类型。
/// </summary>
internal class VelsatecAiWebSocketCompatibleEventData : VelsatecAiWebSocketEventData
{
    /// <summary>
    /// Also writes Params under "result", so older clients that read "result" still find the same
    /// object.
    /// </summary>
    [JsonPropertyName("result")]
    public object Result => Params;
}

/// <summary>
/// WebSocket 反馈事件的的 params 数据类型。
/// </summary>
internal class VelsatecAiWebSocketEventParamsData
{
    /// <summary>
    /// 事件名
    /// </summary>
    [JsonPropertyName("sub_event")]
    public string SubEvent { get; set; } = null!;

    /// <summary>
    /// 事件数据
    /// </summary>
    [JsonPropertyName("data")]
    public object Data { get; set; } = null!;
}
