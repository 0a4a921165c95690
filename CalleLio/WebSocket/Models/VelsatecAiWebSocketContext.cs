/*
 * String constants shared by the WebSocket code: one query method name, three path prefixes for
 * call, subscribe and unsubscribe (each ending in a slash), and five module names.
 */
namespace CalleLio.WebSocket.Models;

internal static class VelsatecAiWebSocketContext
{
    public const string QueryMethodName = "Query";

    public const string CallMethodPath = "Call/";
    public const string SubscribeMethodPath = "Subscribe/";
    public const string UnSubscribeMethodPath = "UnSubscribe/";

    public const string DnssdModuleName = "Dnssd";
    public const string ModulesModuleName = "Modules";
    public const string DeviceModuleName = "Device";
    public const string FeedbackModuleName = "Feedback";
    public const string ActivationModuleName = "Activation";
}
