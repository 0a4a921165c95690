// Stand-in for the UDI daemon, the device's local service that the program reaches over HTTP/1.1 on the unix
// socket /run/com.ifpdos.udi.server: the product model, the event streams (server-sent events) and the OTA topics.
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandInServers;

/// <summary>
/// Answers <c>GET /v1/device/product/model</c> with its model, keeps each client's event subscriptions
/// (<c>/v1/udi/events/add/list</c>, <c>/v1/udi/events/remove</c>, keyed by the stream's uuid) and streams
/// events to <c>GET /v1/udi/events/subscribe?uuid=</c>. A post to <c>/v1/ota/{canupdate,download,install}/app</c>
/// is answered by an event on the same topic (install first sends <c>/v1/ota/progress/app</c> events), pushed
/// before the post's own reply, to the streams subscribed to it; events for a stream that is not open yet wait
/// for it. The offered update is <c>newVersion</c> with the package file at <c>packagePath</c>.
/// </summary>
public sealed class UdiDaemonStandIn : IDisposable
{
    public const string DefaultSocketPath = "/run/com.ifpdos.udi.server";

    private readonly string _model;
    private readonly string? _newVersion;
    private readonly string? _packagePath;
    private readonly object _gate = new();
    private readonly Dictionary<string, Subscriber> _subscribers = new();
    private readonly List<Socket> _connections = new();
    private Socket? _listener;
    private string? _socketPath;

    public UdiDaemonStandIn(string model, string? newVersion = null, string? packagePath = null)
    {
        _model = model;
        _newVersion = newVersion;
        _packagePath = packagePath;
    }

    /// <summary>
    /// When set, OTA posts are accepted but never answered by an event.
    /// </summary>
    public bool Silent { get; init; }

    /// <summary>
    /// With <c>--udi</c> on the command line, starts a stand-in from <c>--udi-model=</c>, <c>--udi-new-version=</c>,
    /// <c>--udi-package=</c>, <c>--udi-silent</c> and <c>--udi-socket=</c>; otherwise returns null.
    /// </summary>
    public static UdiDaemonStandIn? StartFromCommandLine(string[] args)
    {
        if (!args.Contains("--udi"))
            return null;
        string? Option(string name) => args.FirstOrDefault(a => a.StartsWith(name + "="))?[(name.Length + 1)..];
        var daemon = new UdiDaemonStandIn(Option("--udi-model") ?? "UDI-STAND-IN", Option("--udi-new-version"),
            Option("--udi-package")) { Silent = args.Contains("--udi-silent") };
        daemon.Start(Option("--udi-socket") ?? DefaultSocketPath);
        Console.WriteLine($"UDI daemon stand-in on {daemon._socketPath}");
        return daemon;
    }

    public void Start(string socketPath = DefaultSocketPath)
    {
        File.Delete(socketPath);
        _socketPath = socketPath;
        _listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        _listener.Bind(new UnixDomainSocketEndPoint(socketPath));
        _listener.Listen();
        _ = AcceptAsync(_listener);
    }

    private async Task AcceptAsync(Socket listener)
    {
        while (true)
        {
            Socket socket;
            try
            {
                socket = await listener.AcceptAsync();
            }
            catch (Exception)
            {
                return; // disposed
            }

            lock (_gate)
                _connections.Add(socket);
            _ = ServeAsync(socket);
        }
    }

    private async Task ServeAsync(Socket socket)
    {
        try
        {
            await using var stream = new NetworkStream(socket, ownsSocket: true);
            var reader = new HttpReader(stream);
            while (await reader.ReadRequestAsync() is { } request)
            {
                if (!request.Headers.TryGetValue("Authorization", out var auth) || auth.Length <= "Bearer ".Length)
                    await WriteAsync(stream, Reply("401 Unauthorized", "{}"));
                else if (request.Method == "GET" && request.Path == "/v1/udi/events/subscribe")
                {
                    await StreamEventsAsync(stream, reader, request.Query.GetValueOrDefault("uuid") ?? "");
                    return;
                }
                else
                    await WriteAsync(stream, Reply(Handle(request)));
            }
        }
        catch (Exception)
        {
            // The client dropped the connection or the stand-in was disposed.
        }
        finally
        {
            lock (_gate)
                _connections.Remove(socket);
        }
    }

    private (string Status, string Body) Handle(HttpRequest request)
    {
        var segments = request.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        switch (request.Method, request.Path)
        {
            case ("GET", "/v1/device/product/model"):
                return ("200 OK", new JsonObject { ["value"] = _model }.ToJsonString());
            case ("POST", "/v1/udi/events/add/list"):
                return ChangeSubscriptions(request.Body, add: true);
            case ("POST", "/v1/udi/events/remove"):
                return ChangeSubscriptions(request.Body, add: false);
            case ("POST", _) when segments is ["v1", "ota", ("canupdate" or "download" or "install") and var topic, var app]:
                if (!Silent)
                    AnswerOta(request.Path, topic, app);
                return ("200 OK", "{}");
            default:
                return ("404 Not Found", "{}");
        }
    }

    private (string, string) ChangeSubscriptions(string body, bool add)
    {
        var list = JsonNode.Parse(body);
        var uuid = list?["uuid"]?.GetValue<string>();
        if (uuid is null)
            return ("400 Bad Request", "{}");
        lock (_gate)
        {
            var subscriber = GetSubscriber(uuid);
            foreach (var topic in list!["events"]?.AsArray().Select(e => e!.GetValue<string>()) ?? [])
                if (add)
                    subscriber.Topics.Add(topic);
                else
                    subscriber.Topics.Remove(topic);
        }

        return ("200 OK", "{}");
    }

    private void AnswerOta(string path, string topic, string app)
    {
        var update = new JsonObject { ["newVersion"] = _newVersion };
        if (topic != "canupdate" && _newVersion is not null && _packagePath is not null)
        {
            using var file = File.OpenRead(_packagePath);
            update["downloadUrl"] = new Uri(Path.GetFullPath(_packagePath)).AbsoluteUri;
            update["fileMd5"] = Convert.ToHexStringLower(MD5.HashData(file));
            update["localFilePath"] = _packagePath;
            update["fileSize"] = file.Length;
        }

        if (topic == "install")
            foreach (var (state, progress) in new[] { ("1", 0), ("2", 50), ("3", 100) })
                Push("/v1/ota/progress/" + app, new JsonObject { ["progress"] = progress, ["state"] = state });
        Push(path, new JsonObject { ["data"] = update });
    }

    private void Push(string topic, JsonNode payload)
    {
        var text = $"event: {topic}\ndata: {payload.ToJsonString()}\n\n";
        lock (_gate)
            foreach (var subscriber in _subscribers.Values.Where(s => s.Topics.Contains(topic)))
            {
                if (subscriber.Stream is null)
                    subscriber.Pending.Append(text);
                else
                    try
                    {
                        subscriber.Stream.Write(Encoding.UTF8.GetBytes(text));
                    }
                    catch (Exception)
                    {
                        subscriber.Stream = null;
                    }
            }
    }

    /// <summary>
    /// Sends the events waiting for this uuid, then every later one, until the client closes the stream.
    /// </summary>
    private async Task StreamEventsAsync(NetworkStream stream, HttpReader reader, string uuid)
    {
        await WriteAsync(stream,
            "HTTP/1.1 200 OK\r\nContent-Type: text/event-stream\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");
        Subscriber subscriber;
        lock (_gate)
        {
            subscriber = GetSubscriber(uuid);
            stream.Write(Encoding.UTF8.GetBytes(subscriber.Pending.ToString()));
            subscriber.Pending.Clear();
            subscriber.Stream = stream;
        }

        try
        {
            while (await reader.ReadAsync() > 0)
            {
            }
        }
        finally
        {
            lock (_gate)
                if (subscriber.Stream == stream)
                    subscriber.Stream = null;
        }
    }

    private Subscriber GetSubscriber(string uuid)
    {
        if (!_subscribers.TryGetValue(uuid, out var subscriber))
            _subscribers[uuid] = subscriber = new Subscriber();
        return subscriber;
    }

    private static string Reply((string Status, string Body) reply) => Reply(reply.Status, reply.Body);

    private static string Reply(string status, string body) =>
        $"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\n\r\n{body}";

    private static Task WriteAsync(NetworkStream stream, string text) => stream.WriteAsync(Encoding.UTF8.GetBytes(text)).AsTask();

    public void Dispose()
    {
        _listener?.Dispose();
        lock (_gate)
            foreach (var connection in _connections)
                connection.Dispose();
        if (_socketPath is not null)
            File.Delete(_socketPath);
    }

    private sealed class Subscriber
    {
        public HashSet<string> Topics { get; } = new();

        public StringBuilder Pending { get; } = new();

        public NetworkStream? Stream { get; set; }
    }

    private sealed record HttpRequest(string Method, string Path, Dictionary<string, string> Query,
        Dictionary<string, string> Headers, string Body);

    /// <summary>
    /// Reads HTTP/1.1 requests (request line, headers, a body by Content-Length or chunked) from a connection.
    /// </summary>
    private sealed class HttpReader(Stream stream)
    {
        private readonly byte[] _buffer = new byte[8192];
        private int _start;
        private int _end;

        public async Task<HttpRequest?> ReadRequestAsync()
        {
            var requestLine = await ReadLineAsync();
            if (string.IsNullOrEmpty(requestLine))
                return null;
            var parts = requestLine.Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (await ReadLineAsync() is { Length: > 0 } line)
            {
                var colon = line.IndexOf(':');
                headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
            }

            var body = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked"))
            {
                while (Convert.ToInt32((await ReadLineAsync())?.Split(';')[0], 16) is var size and > 0)
                {
                    await ReadBytesAsync(body, size);
                    await ReadLineAsync();
                }

                while (await ReadLineAsync() is { Length: > 0 })
                {
                }
            }
            else if (headers.TryGetValue("Content-Length", out var length))
                await ReadBytesAsync(body, int.Parse(length));

            var target = parts[1].Split('?', 2);
            var query = target.Length < 2
                ? new Dictionary<string, string>()
                : target[1].Split('&').Select(p => p.Split('=', 2))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p.ElementAtOrDefault(1) ?? ""));
            return new HttpRequest(parts[0], target[0], query, headers, Encoding.UTF8.GetString(body.ToArray()));
        }

        /// <summary>
        /// Reads whatever comes next; 0 when the client closed the connection.
        /// </summary>
        public async Task<int> ReadAsync()
        {
            if (_start < _end)
            {
                var count = _end - _start;
                _start = _end;
                return count;
            }

            return await stream.ReadAsync(_buffer);
        }

        private async Task<bool> FillAsync()
        {
            if (_start < _end)
                return true;
            _start = 0;
            _end = await stream.ReadAsync(_buffer);
            return _end > 0;
        }

        private async Task<string?> ReadLineAsync()
        {
            var line = new StringBuilder();
            while (await FillAsync())
            {
                var b = (char)_buffer[_start++];
                if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append(b);
            }

            return line.Length > 0 ? line.ToString() : null;
        }

        private async Task ReadBytesAsync(MemoryStream body, int count)
        {
            while (count > 0 && await FillAsync())
            {
                var n = Math.Min(count, _end - _start);
                body.Write(_buffer, _start, n);
                _start += n;
                count -= n;
            }
        }
    }
}
