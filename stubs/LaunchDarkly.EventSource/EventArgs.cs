// Stand-in for LaunchDarkly.EventSource (not served by NuGet): the arguments of the event stream's events.
namespace LaunchDarkly.EventSource;

/// <summary>
/// The state of an <see cref="EventSource"/>.
/// </summary>
public enum ReadyState
{
    Connecting,
    Open,
    Closed,
    Shutdown,
}

/// <summary>
/// One server-sent event: the text of its <c>data:</c> lines, joined by line feeds.
/// </summary>
public sealed class MessageEvent(string data)
{
    public string Data { get; } = data;
}

public sealed class MessageReceivedEventArgs(string eventName, MessageEvent message) : EventArgs
{
    /// <summary>
    /// The <c>event:</c> field, or "message" when the event has none.
    /// </summary>
    public string EventName { get; } = eventName;

    public MessageEvent Message { get; } = message;
}

public sealed class StateChangedEventArgs(ReadyState readyState) : EventArgs
{
    public ReadyState ReadyState { get; } = readyState;
}

public sealed class ExceptionEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;
}
