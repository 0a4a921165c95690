namespace CalleLio.WebSocket.Models;

/// <summary>
/// Request data whose payload type is left as plain object.
/// </summary>
internal class VelsatecAiWebSocketRequestData : VelsatecAiWebSocketRequestData<object>;
