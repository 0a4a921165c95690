/*
 * Contract for disposable event sources that expose an EventTriggered event and an Initialize
 * step.
 */
namespace CalleLio.WebSocket.Event.Handlers;

internal interface IVelsatecAiWebSocketEventHandler : IDisposable
{
    event EventHandler<VelsatecAiWebSocketEventArgs> EventTriggered;
    void Initialize();
}
