using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// WebSocket 响应的 result 基础数据类型
/// </summary>
internal class VelsatecAiWebSocketResultBaseData
{
    /// <summary>
    /// 错误码
    /// </summary>
    [JsonPropertyName("errorCode")]
    public int ErrorCode { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
