/*
 * Contract for call handlers: a handler claims a method name, then asynchronously builds response
 * data from the call parameters.
 */
using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Call.Handlers;

internal interface IVelsatecAiWebSocketCallHandler
{
    bool IsMatchedHandler(string method);

    Task<VelsatecAiWebSocketCallResponseData> HandleAsync(VelsatecAiWebSocketCallParam callParam);
}
