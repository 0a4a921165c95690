// Stand-in for dotnetCampus.Ipc (not served by NuGet): routes JSON requests and notifications by path, as
// a server on the provider's own pipe and as a client of peers' pipes.
using System.Collections.Concurrent;
using System.IO.Pipes;
using dotnetCampus.Ipc.Pipes;
using dotnetCampus.Ipc.Utils.Logging;
using Newtonsoft.Json.Linq;

namespace dotnetCampus.Ipc.IpcRouteds.DirectRouteds;

/// <summary>
/// Serves the handlers added here on the pipe of its <see cref="IpcProvider"/> once <see cref="StartServer"/>
/// is called, and connects to other providers' pipes with <see cref="GetAndConnectClientAsync"/>. Arguments
/// and results travel as JSON (Newtonsoft, so [JsonProperty] names apply).
/// </summary>
public class JsonIpcDirectRoutedProvider
{
    private readonly IpcProvider _ipcProvider;
    private readonly ConcurrentDictionary<(string Kind, string Path), Func<JToken?, Task<JToken?>>> _handlers = new();
    private readonly Dictionary<string, Task<JsonIpcDirectRoutedClientProxy>> _clients = new();

    public JsonIpcDirectRoutedProvider(IpcProvider ipcProvider)
    {
        _ipcProvider = ipcProvider;
    }

    /// <summary>
    /// Answers requests on <paramref name="routedPath"/> that carry no argument.
    /// </summary>
    public void AddRequestHandler<TResponse>(string routedPath, Func<Task<TResponse>> handler) =>
        _handlers[(IpcRoutedMessage.RequestKind, routedPath)] =
            async _ => IpcRoutedMessage.ToPayload(await handler().ConfigureAwait(false));

    /// <summary>
    /// Answers requests on <paramref name="routedPath"/> with the result of <paramref name="handler"/> for
    /// their argument.
    /// </summary>
    public void AddRequestHandler<TRequest, TResponse>(string routedPath, Func<TRequest, Task<TResponse>> handler) =>
        _handlers[(IpcRoutedMessage.RequestKind, routedPath)] = async payload =>
            IpcRoutedMessage.ToPayload(await handler(IpcRoutedMessage.FromPayload<TRequest>(payload)).ConfigureAwait(false));

    /// <summary>
    /// Calls <paramref name="handler"/> with the argument of each notification on <paramref name="routedPath"/>.
    /// </summary>
    public void AddNotifyHandler<T>(string routedPath, Action<T> handler) =>
        _handlers[(IpcRoutedMessage.NotifyKind, routedPath)] = payload =>
        {
            handler(IpcRoutedMessage.FromPayload<T>(payload));
            return Task.FromResult<JToken?>(null);
        };

    /// <summary>
    /// Starts listening on the provider's pipe.
    /// </summary>
    public void StartServer() => _ipcProvider.StartServer(ServeAsync);

    /// <summary>
    /// Connects to the provider whose pipe is named <paramref name="serverPeerName"/>; a live connection to
    /// the same peer is reused.
    /// </summary>
    public Task<JsonIpcDirectRoutedClientProxy> GetAndConnectClientAsync(string serverPeerName)
    {
        lock (_clients)
        {
            if (!_clients.TryGetValue(serverPeerName, out var client) || client.IsFaulted || client.IsCanceled
                || (client.IsCompletedSuccessfully && client.Result.IsClosed))
            {
                client = ConnectAsync(serverPeerName);
                _clients[serverPeerName] = client;
            }

            return client;
        }
    }

    private async Task<JsonIpcDirectRoutedClientProxy> ConnectAsync(string serverPeerName)
    {
        var stream = await _ipcProvider.ConnectAsync(serverPeerName).ConfigureAwait(false);
        return new JsonIpcDirectRoutedClientProxy(stream, serverPeerName, _ipcProvider.Logger);
    }

    private async Task ServeAsync(PipeStream stream)
    {
        var logger = _ipcProvider.Logger;
        var writeLock = new SemaphoreSlim(1, 1);
        try
        {
            while (await IpcRoutedMessage.ReadAsync(stream).ConfigureAwait(false) is { } message)
            {
                logger.Log(LogLevel.Debug, $"Received {message.Kind} {message.Path} #{message.Id}.");
                _ipcProvider.Schedule(() => HandleAsync(stream, writeLock, message));
            }

            logger.Log(LogLevel.Debug, $"A peer left pipe {_ipcProvider.PipeName}.");
        }
        catch (Exception e)
        {
            logger.Log(LogLevel.Warning, $"Lost a peer of pipe {_ipcProvider.PipeName}.", e);
        }
        finally
        {
            await stream.DisposeAsync().ConfigureAwait(false);
        }
    }

    private async Task HandleAsync(PipeStream stream, SemaphoreSlim writeLock, IpcRoutedMessage message)
    {
        var response = new IpcRoutedMessage { Kind = IpcRoutedMessage.ResponseKind, Id = message.Id, Path = message.Path };
        if (_handlers.TryGetValue((message.Kind, message.Path ?? string.Empty), out var handler))
        {
            try
            {
                response.Payload = await handler(message.Payload).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _ipcProvider.Logger.Log(LogLevel.Error, $"The handler of {message.Kind} {message.Path} failed.", e);
                response.Error = e.ToString();
            }
        }
        else
        {
            _ipcProvider.Logger.Log(LogLevel.Warning, $"No handler for {message.Kind} {message.Path}.");
            response.Error = $"No handler for {message.Kind} {message.Path} on pipe {_ipcProvider.PipeName}.";
        }

        try
        {
            await response.WriteAsync(stream, writeLock).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _ipcProvider.Logger.Log(LogLevel.Warning, $"Could not answer {message.Kind} {message.Path} #{message.Id}.", e);
        }
    }
}
