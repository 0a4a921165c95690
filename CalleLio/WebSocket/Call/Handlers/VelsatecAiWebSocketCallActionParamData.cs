using CalleLio.Ipc;
using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Call.Handlers;

/// <summary>
/// 操作参数
/// </summary>
[IpcDataContract]
public class VelsatecAiWebSocketCallActionParamData
{
    /// <summary>
    /// 应用ID
    /// </summary>
    [JsonPropertyName("appId")]
    public string? AppId { get; set; }
}
