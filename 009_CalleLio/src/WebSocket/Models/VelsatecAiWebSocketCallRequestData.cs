namespace CalleLio.WebSocket.Models;

/// <summary>
/// A call request whose parameters carry a payload of type T.
/// </summary>
internal class VelsatecAiWebSocketCallRequestData<T> : VelsatecAiWebSocketRequestData<VelsatecAiWebSocketCallRequestParams<T>> where T : class;
