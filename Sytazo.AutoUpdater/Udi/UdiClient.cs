/*
 * Wraps a local UDI service that is reached over HTTP through a named pipe on Windows or a Unix
 * domain socket on Linux, and that pushes server-sent events. The first request, subscribe or
 * unsubscribe opens one shared event stream identified by a fresh UUID, and every later call waits
 * on that same connection. Subscriptions are kept in an immutable list and re-posted each time the
 * stream opens. Incoming events go to the handler registered under the event's name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Sytazo.AutoUpdater.Log;
using LaunchDarkly.EventSource;

namespace Sytazo.AutoUpdater.Udi;

public sealed class UdiClient : IDisposable
{
    /// <summary>
    /// Sent as the bearer header on every HTTP request; the constructor rejects null or empty
    /// values.
    /// </summary>
    private string Token { get; }

    private const string UdiEventListUrlPath = "/v1/udi/events/add/list";
    private const string RemoveUdiEventListUrlPath = "/v1/udi/events/remove";

    /// <summary>
    /// Built on first use, so an unsupported platform throws PlatformNotSupportedException at the
    /// first request rather than in the constructor.
    /// </summary>
    private readonly Lazy<HttpClient> _httpClient;
    private HttpClient HttpClient => _httpClient.Value;

    /// <summary>
    /// Swapped atomically as a whole, so readers always see a consistent snapshot; the full list is
    /// re-sent whenever the stream opens.
    /// </summary>
    private ImmutableList<string> _subscribedEvents = ImmutableList<string>.Empty;
    /// <summary>
    /// Looked up by the incoming event name, so a subscription path only gets messages if it
    /// matches the server's event name exactly.
    /// </summary>
    private readonly ConcurrentDictionary<string, Action<string, string>> _handlers = new();

    private EventSource _eventSource;
    /// <summary>
    /// Null until the first connect; it is never reset, so a failed connection is rethrown to every
    /// later caller.
    /// </summary>
    private TaskCompletionSource _connectionTaskSource;

    /// <summary>
    /// Names this client's stream to the server, both in the subscribe URL and in every add or
    /// remove body.
    /// </summary>
    private string _uuid;

    public UdiClient(string token)
    {
        Token = string.IsNullOrEmpty(token)
            ? throw new ArgumentNullException("传入的token为空，请申请一个Udi的Token")
            : token;
        _httpClient = new Lazy<HttpClient>(CreateHttpClient);
    }

    public Task SubscribeEventAsync(string urlPath, Action<string, string> jsonHandler)
    {
        // A later handler for the same path replaces the earlier one, and the path stays in the
        // list once, so one unsubscribe removes it.
        _handlers[urlPath] = jsonHandler;
        ImmutableInterlocked.Update(ref _subscribedEvents, l => l.Contains(urlPath) ? l : l.Add(urlPath));
        // Posts the whole subscription list, not just the new path.
        return SubscribeEvents(
            ImmutableCollectionsMarshal.AsImmutableArray(
                _subscribedEvents.ToArray()
            )
        );
    }

    public Task UnsubscribeEventAsync(string urlPath)
    {
        _handlers.TryRemove(urlPath, out _);
        ImmutableInterlocked.Update(ref _subscribedEvents, l => l.Remove(urlPath));
        // Only the removed path is posted, unlike subscribe, which re-sends the full list.
        return UnsubscribeEvents(ImmutableCollectionsMarshal.AsImmutableArray(new[] { urlPath }));
    }

    public async Task<string> GetAsync(string urlPath, CancellationToken cancellationToken = default)
    {
        await WaitConnectionAsync();
        try
        {
            var result =
                await HttpClient.GetStringAsync(GetFullUrl(urlPath), cancellationToken);
            AutoUpdaterLogger.Info($"[UDI] GET {urlPath}: {result}");
            return result;
        }
        catch (Exception ex)
        {
            AutoUpdaterLogger.Error($"[UDI] GET {urlPath} failed.", ex);
            throw;
        }
    }

    public async Task<string> PostAsync(string urlPath, string jsonBody,
        CancellationToken cancellationToken = default)
    {
        await WaitConnectionAsync();
        try
        {
            // StringContent without a media type defaults to text/plain in UTF-8.
            var content = new StringContent(jsonBody);
            var response = await HttpClient.PostAsync(
                    GetFullUrl(urlPath), content, cancellationToken);
            var responseContent = await response.Content
                .ReadAsStringAsync(cancellationToken);
            // Logged before EnsureSuccessStatusCode so that the body of an error response is still
            // recorded.
            AutoUpdaterLogger.Info(
                $"[UDI] POST {urlPath} {jsonBody}: {response.StatusCode} {responseContent}");
            response.EnsureSuccessStatusCode();
            return responseContent;
        }
        catch (Exception ex)
        {
            AutoUpdaterLogger.Error($"[UDI] POST {urlPath} failed.", ex);
            throw;
        }
    }

    private async Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        // Only the first caller creates the connection source; a later call waits for it. The check
        // and the assignment are one atomic step, so only one connection is ever started.
        if (Interlocked.CompareExchange(ref _connectionTaskSource, new TaskCompletionSource(), null) is { } existing)
        {
            await existing.Task;
            return;
        }
        try
        {
            await ConnectUdiAndSetCallback(cancellationToken);
            // Completes once StartAsync has been started, not once the stream reports Opened; the
            // actual subscribing happens in the Opened handler.
            _connectionTaskSource.SetResult();
        }
        catch (Exception ex)
        {
            // The stored exception faults the shared task, so every waiter and every later
            // WaitConnectionAsync call fails with it.
            _connectionTaskSource.SetException(ex);
        }
    }

    private async Task WaitConnectionAsync()
    {
        // Read into a local first because another thread can set the field between the check and
        // the await.
        var connectionSource = _connectionTaskSource;
        if (connectionSource != null)
            await connectionSource.Task;
        // Either starts the connection, or returns after awaiting the one already in progress.
        await ConnectAsync();
    }

    private Task ConnectUdiAndSetCallback(CancellationToken cancellationToken)
    {
        // A new UUID per connection, stored before the Opened handler can post bodies that use it.
        _uuid = Guid.NewGuid().ToString();
        _eventSource = CreateEventSource(_uuid);
        _eventSource.MessageReceived += (_, e) =>
        {
            AutoUpdaterLogger.Info($"[UDI] Event: {e.EventName} {e.Message.Data}");
            if (_handlers.TryGetValue(e.EventName, out var handler))
                handler.Invoke(e.EventName, e.Message.Data);
        };
        _eventSource.Opened += (_, e) =>
        {
            AutoUpdaterLogger.Info($"[UDI] EventSource opened: {e.ReadyState}");
            // Runs on every open, including reconnects by EventSource, and re-posts the full list;
            // the task is not awaited, so failures only show up through PostAsync's logging.
            SubscribeEvents(
                ImmutableCollectionsMarshal.AsImmutableArray(
                    _subscribedEvents.ToArray()
                ),
                cancellationToken
            );
        };
        _eventSource.Closed += (sender, e) => AutoUpdaterLogger.Info($"[UDI] EventSource closed: {e.ReadyState}");
        _eventSource.Error += (sender, e) => AutoUpdaterLogger.Error("[UDI] EventSource error.", e.Exception);
        AutoUpdaterLogger.Info("[UDI] EventSource starting");
        // Not awaited; the returned task runs the stream's read loop in the background.
        _eventSource.StartAsync();
        AutoUpdaterLogger.Info("[UDI] EventSource started");
        return Task.CompletedTask;
    }

    private async Task SubscribeEvents(ImmutableArray<string> events, CancellationToken token = default)
    {
        await WaitConnectionAsync();
        var parameter = UdiEventListObject.ToJson(_uuid, events);
        await PostAsync(UdiEventListUrlPath, parameter, token);
    }
    
    private async Task UnsubscribeEvents(ImmutableArray<string> events, CancellationToken token = default)
    {
        await WaitConnectionAsync();
        var parameter = UdiEventListObject.ToJson(_uuid, events);
        await PostAsync(RemoveUdiEventListUrlPath, parameter, token);
    }

    private HttpClient CreateHttpClient()
    {
        // In both branches the URL host is only nominal: ConnectCallback ignores the endpoint and
        // always connects to the local pipe or socket.
        if (OperatingSystem.IsWindows())
        {
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (_, token) =>
                {
                    var stream = new NamedPipeClientStream(
                        @"\\.\pipe\com.ifpdos.udi.server");
                    await stream.ConnectAsync(token);
                    return stream;
                }
            };
            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(10),
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Bearer", Token)
                }
            };
        }

        if (OperatingSystem.IsLinux())
        {
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (_, token) =>
                {
                    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                    var endpoint = new UnixDomainSocketEndPoint("/run/com.ifpdos.udi.server");
                    await socket.ConnectAsync(endpoint, token);
                    // ownsSocket makes disposing the stream close the socket as well.
                    return new NetworkStream(socket: socket, ownsSocket: true);
                }
            };
            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(10),
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Bearer", Token)
                }
            };
        }

        throw new PlatformNotSupportedException();
    }

    private EventSource CreateEventSource(string uuid)
    {
        // Shares the same HttpClient, so the stream uses the same transport and bearer header; the
        // infinite read timeout keeps a quiet stream from being dropped.
        return new EventSource(
            Configuration.Builder(new Uri($"http://localhost/v1/udi/events/subscribe?uuid={uuid}"))
                .HttpClient(HttpClient)
                .ReadTimeout(Timeout.InfiniteTimeSpan)
                .Build()
        );
    }

    private static string GetFullUrl(string urlPath)
    {
        return urlPath.StartsWith('/')
            ? $"http://localhost{urlPath}"
            : $"http://localhost/{urlPath}";
    }

    public void Dispose()
    {
        // Only the event stream is closed here; the lazily created HttpClient is not disposed.
        _eventSource?.Dispose();
    }
}
