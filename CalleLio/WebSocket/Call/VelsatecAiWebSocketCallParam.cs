/*
 * Flattens a parsed call request into an immutable parameter object: the raw message text and
 * secure flag are kept as given, while the request's id, protocol version, method and action are
 * copied out of it.
 */
using CalleLio.WebSocket.Models;
using System;
using System.Diagnostics.CodeAnalysis;

namespace CalleLio.WebSocket.Call;

/// <summary>
/// WebSocket Call 类的参数
/// </summary>
internal class VelsatecAiWebSocketCallParam
{
    /// <summary>
    /// 构造一个 WebSocket Call 参数
    /// </summary>
    /// <param name="requestData"></param>
    /// <param name="data"></param>
    /// <param name="isSecure"></param>
    public VelsatecAiWebSocketCallParam(VelsatecAiWebSocketCallRequestData<object> requestData, string data, bool isSecure)
    {
        Data = data;
        IsSecure = isSecure;

        Id = requestData.Id;
        JsonRpc = requestData.JsonRpc;
        // A missing method, or missing params or action, becomes an empty string, so handlers that
        // match on Method or Action never see null.
        Method = requestData.Method ?? string.Empty;
        Action = requestData.Params?.Action ?? string.Empty;
    }

    public object? Id { get; }

    public string JsonRpc { get; }

    public string Method { get; }

    public string Action { get; }

    public string Data { get; }

    public bool IsSecure { get; }
}   
