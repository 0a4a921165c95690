// Stand-in for dotnetCampus.Ipc (not served by NuGet): a connection to a peer's pipe that sends requests and
// notifications and matches the answers by id.
using System.Collections.Concurrent;
using System.IO.Pipes;
using dotnetCampus.Ipc.Utils.Logging;
using Newtonsoft.Json.Linq;

namespace dotnetCampus.Ipc.IpcRouteds.DirectRouteds;

/// <summary>
/// Sends to one peer. Each call waits for the peer's answer (for a notification: until its handler ran) and
/// throws when the peer reports an error or the connection is lost. Calls may run concurrently.
/// </summary>
public class JsonIpcDirectRoutedClientProxy
{
    private readonly PipeStream _stream;
    private readonly string _peerName;
    private readonly IpcLogger _logger;
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken?>> _pending = new();
    private long _lastId;
    private volatile bool _isClosed;

    internal JsonIpcDirectRoutedClientProxy(PipeStream stream, string peerName, IpcLogger logger)
    {
        _stream = stream;
        _peerName = peerName;
        _logger = logger;
        _ = ReadResponsesAsync();
    }

    internal bool IsClosed => _isClosed;

    /// <summary>
    /// Sends a notification with <paramref name="argument"/> to <paramref name="routedPath"/>.
    /// </summary>
    public Task NotifyAsync<T>(string routedPath, T argument) =>
        SendAsync(IpcRoutedMessage.NotifyKind, routedPath, IpcRoutedMessage.ToPayload(argument));

    /// <summary>
    /// Sends a notification without an argument to <paramref name="routedPath"/>.
    /// </summary>
    public Task NotifyAsync(string routedPath) => SendAsync(IpcRoutedMessage.NotifyKind, routedPath, null);

    /// <summary>
    /// Sends a request without an argument to <paramref name="routedPath"/> and returns the peer's answer.
    /// </summary>
    public async Task<T?> GetResponseAsync<T>(string routedPath) =>
        IpcRoutedMessage.FromPayload<T>(await SendAsync(IpcRoutedMessage.RequestKind, routedPath, null).ConfigureAwait(false));

    /// <summary>
    /// Sends a request with <paramref name="argument"/> to <paramref name="routedPath"/> and returns the peer's answer.
    /// </summary>
    public async Task<T?> GetResponseAsync<T>(string routedPath, object argument) =>
        IpcRoutedMessage.FromPayload<T>(await SendAsync(IpcRoutedMessage.RequestKind, routedPath,
            IpcRoutedMessage.ToPayload(argument)).ConfigureAwait(false));

    private async Task<JToken?> SendAsync(string kind, string routedPath, JToken? payload)
    {
        var id = Interlocked.Increment(ref _lastId);
        var answer = new TaskCompletionSource<JToken?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = answer;
        if (_isClosed)
        {
            _pending.TryRemove(id, out _);
            throw new IOException($"The connection to IPC peer {_peerName} is closed.");
        }

        try
        {
            _logger.Log(LogLevel.Debug, $"Sending {kind} {routedPath} #{id} to {_peerName}.");
            await new IpcRoutedMessage { Kind = kind, Id = id, Path = routedPath, Payload = payload }
                .WriteAsync(_stream, _writeLock).ConfigureAwait(false);
        }
        catch
        {
            _pending.TryRemove(id, out _);
            throw;
        }

        return await answer.Task.ConfigureAwait(false);
    }

    private async Task ReadResponsesAsync()
    {
        Exception closed;
        try
        {
            while (await IpcRoutedMessage.ReadAsync(_stream).ConfigureAwait(false) is { } message)
            {
                if (_pending.TryRemove(message.Id, out var answer))
                {
                    if (message.Error is null)
                    {
                        answer.TrySetResult(message.Payload);
                    }
                    else
                    {
                        answer.TrySetException(new InvalidOperationException(
                            $"IPC peer {_peerName} failed {message.Path}: {message.Error}"));
                    }
                }
            }

            closed = new IOException($"IPC peer {_peerName} closed the connection.");
        }
        catch (Exception e)
        {
            closed = new IOException($"The connection to IPC peer {_peerName} was lost.", e);
        }

        _isClosed = true;
        _logger.Log(LogLevel.Information, closed.Message);
        foreach (var id in _pending.Keys)
        {
            if (_pending.TryRemove(id, out var answer))
            {
                answer.TrySetException(closed);
            }
        }

        await _stream.DisposeAsync().ConfigureAwait(false);
    }
}
