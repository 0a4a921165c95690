using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// A call request whose parameters carry a payload of type T.
/// </summary>
internal class VelsatecAiWebSocketCallRequestData<T> : VelsatecAiWebSocketRequestData<VelsatecAiWebSocketCallRequestParams<T>> where T : class;

/// <summary>
/// WebSocket Call 请求 params 数据类型
/// </summary>
internal class VelsatecAiWebSocketCallRequestParams<T> where T : class
{
    /// <summary>
    /// 操作名
    /// </summary>
    [JsonPropertyName("action")]
    public string? Action { get; set; }

    /// <summary>
    /// 操作参数
    /// </summary>
    [JsonPropertyName("actionParams")]
    public T? ActionParams { get; set; }
}
