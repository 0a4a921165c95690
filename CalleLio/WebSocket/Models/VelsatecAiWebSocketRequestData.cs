using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// Request data whose payload type is left as plain object.
/// </summary>
internal class VelsatecAiWebSocketRequestData : VelsatecAiWebSocketRequestData<object>;

/// <summary>
/// WebSocket 请求的数据类型（JSON-RPC 2.0），params 的类型为 T
/// </summary>
internal class VelsatecAiWebSocketRequestData<T>
{
    /// <summary>
    /// JSON-RPC 版本
    /// </summary>
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; } = "2.0";

    /// <summary>
    /// 请求 ID，原样回传
    /// </summary>
    [JsonPropertyName("id")]
    public object? Id { get; set; }

    /// <summary>
    /// 请求方法
    /// </summary>
    [JsonPropertyName("method")]
    public string Method { get; set; } = null!;

    /// <summary>
    /// 请求参数
    /// </summary>
    [JsonPropertyName("params")]
    public T? Params { get; set; }
}
