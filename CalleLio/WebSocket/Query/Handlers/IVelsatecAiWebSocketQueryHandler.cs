/*
 * Contract for query handlers: a handler matches an array of path nodes, then asynchronously
 * returns result data, given a security flag.
 */
using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Query.Handlers;

internal interface IVelsatecAiWebSocketQueryHandler
{
    bool IsMatchedHandler(string[] nodes);

    Task<VelsatecAiWebSocketQueryResultData> HandleAsync(string[] nodes, bool isSecure);
}
