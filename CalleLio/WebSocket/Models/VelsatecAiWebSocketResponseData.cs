using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// WebSocket 响应的数据类型（JSON-RPC 2.0），result 的类型为 T
/// </summary>
internal class VelsatecAiWebSocketResponseData<T>
{
    /// <summary>
    /// JSON-RPC 版本
    /// </summary>
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; } = "2.0";

    /// <summary>
    /// 请求 ID
    /// </summary>
    [JsonPropertyName("id")]
    public object? Id { get; set; }

    /// <summary>
    /// 请求方法
    /// </summary>
    [JsonPropertyName("method")]
    public string? Method { get; set; }

    /// <summary>
    /// 响应结果
    /// </summary>
    [JsonPropertyName("result")]
    public T? Result { get; set; }
}
