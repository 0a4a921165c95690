// Stand-in for LaunchDarkly.EventSource (not served by NuGet): a server-sent events (text/event-stream) client.
using System.Net.Http.Headers;
using System.Text;

namespace LaunchDarkly.EventSource;

/// <summary>
/// Reads a server-sent events stream with the configured <see cref="HttpClient"/> and raises
/// <see cref="MessageReceived"/> for each event. A lost stream is reported through <see cref="Error"/> and
/// <see cref="Closed"/> and opened again after the retry delay, until the source is disposed.
/// </summary>
public class EventSource : IDisposable
{
    private readonly Configuration _configuration;
    private readonly CancellationTokenSource _disposed = new();
    private TimeSpan _retryDelay = TimeSpan.FromSeconds(1);

    public EventSource(Configuration configuration) => _configuration = configuration;

    public event EventHandler<MessageReceivedEventArgs>? MessageReceived;

    public event EventHandler<StateChangedEventArgs>? Opened;

    public event EventHandler<StateChangedEventArgs>? Closed;

    public event EventHandler<ExceptionEventArgs>? Error;

    /// <summary>
    /// Reads the stream until the source is disposed, opening it again whenever it ends or fails.
    /// </summary>
    public async Task StartAsync()
    {
        var token = _disposed.Token;
        while (!token.IsCancellationRequested)
        {
            var opened = false;
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, _configuration.Uri);
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
                using var response = await _configuration.HttpClient
                    .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false));
                opened = true;
                Opened?.Invoke(this, new StateChangedEventArgs(ReadyState.Open));
                await ReadEventsAsync(reader, token).ConfigureAwait(false);
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                Error?.Invoke(this, new ExceptionEventArgs(ex));
            }
            catch
            {
                // Disposed while reading: the stream is closed on purpose.
            }

            if (opened)
                Closed?.Invoke(this, new StateChangedEventArgs(token.IsCancellationRequested ? ReadyState.Shutdown : ReadyState.Closed));
            try
            {
                await Task.Delay(_retryDelay, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Parses the <c>event:</c>, <c>data:</c> and <c>retry:</c> fields; a blank line ends an event and lines
    /// starting with a colon are comments. Returns when the server ends the stream.
    /// </summary>
    private async Task ReadEventsAsync(StreamReader reader, CancellationToken token)
    {
        string? eventName = null;
        var data = new StringBuilder();
        var hasData = false;
        while (await ReadLineAsync(reader, token).ConfigureAwait(false) is { } line)
        {
            if (line.Length == 0)
            {
                if (hasData)
                    MessageReceived?.Invoke(this, new MessageReceivedEventArgs(eventName ?? "message", new MessageEvent(data.ToString())));
                eventName = null;
                data.Clear();
                hasData = false;
                continue;
            }

            if (line[0] == ':')
                continue;
            var colon = line.IndexOf(':');
            var field = colon < 0 ? line : line[..colon];
            var value = colon < 0 ? "" : line[(colon + 1)..];
            if (value.StartsWith(' '))
                value = value[1..];
            switch (field)
            {
                case "event":
                    eventName = value;
                    break;
                case "data":
                    if (hasData)
                        data.Append('\n');
                    data.Append(value);
                    hasData = true;
                    break;
                case "retry" when int.TryParse(value, out var milliseconds):
                    _retryDelay = TimeSpan.FromMilliseconds(milliseconds);
                    break;
            }
        }
    }

    private async Task<string?> ReadLineAsync(StreamReader reader, CancellationToken token)
    {
        if (_configuration.ReadTimeout == Timeout.InfiniteTimeSpan)
            return await reader.ReadLineAsync(token).ConfigureAwait(false);
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(_configuration.ReadTimeout);
        try
        {
            return await reader.ReadLineAsync(timeout.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            throw new TimeoutException($"No data from the event stream within {_configuration.ReadTimeout}.");
        }
    }

    /// <summary>
    /// Stops reading and closes the stream; the <see cref="HttpClient"/> stays with its owner.
    /// </summary>
    public void Dispose()
    {
        _disposed.Cancel();
    }
}
