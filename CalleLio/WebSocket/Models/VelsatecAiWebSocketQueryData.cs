using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

/// <summary>
/// WebSocket 查询请求的数据类型
/// </summary>
internal class VelsatecAiWebSocketQueryRequestData : VelsatecAiWebSocketRequestData<VelsatecAiWebSocketQueryParams>
{
    
}

/// <summary>
/// WebSocket 查询请求 params 数据类型
/// </summary>
internal class VelsatecAiWebSocketQueryParams
{
    /// <summary>
    /// The path is an array of segments; a query with no matching path yields error 101.
    /// </summary>
    [JsonPropertyName("path")]
    public string[] Path { get; set; } = null!;
}

/// <summary>
/// WebSocket 查询响应的数据类型
/// </summary>
internal class VelsatecAiWebSocketQueryResponseData : VelsatecAiWebSocketResponseData<VelsatecAiWebSocketQueryResultData>
{
    
}

/// <summary>
/// WebSocket 查询响应的 result 数据类型
/// </summary>
internal class VelsatecAiWebSocketQueryResultData : VelsatecAiWebSocketResultBaseData
{
    /// <summary>
    /// Holds whatever the matched path returns; its JSON shape depends on the query and is not
    /// fixed here.
    /// </summary>
    [JsonPropertyName("data")] 
    public object Data { get; set; } = null!;
}
