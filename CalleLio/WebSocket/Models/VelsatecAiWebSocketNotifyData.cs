using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// WebSocket 通知的数据类型（JSON-RPC 2.0 notification，没有 id），params 的类型为 T
/// </summary>
internal class VelsatecAiWebSocketNotifyData<T>
{
    /// <summary>
    /// JSON-RPC 版本
    /// </summary>
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; } = "2.0";

    /// <summary>
    /// 通知方法
    /// </summary>
    [JsonPropertyName("method")]
    public string Method { get; set; } = null!;

    /// <summary>
    /// 通知参数
    /// </summary>
    [JsonPropertyName("params")]
    public T Params { get; set; } = default!;
}
