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
    private StandInSocketServer? _server;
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
    public bool Silent { get; set; }

    /// <summary>
    /// With <c>--udi</c> on the command line, starts a stand-in from <c>--udi-model=</c>, <c>--udi-new-version=</c>,
    /// <c>--udi-package=</c>, <c>--udi-silent</c> and <c>--udi-socket=</c>; otherwise returns null.
    /// </summary>
    public static UdiDaemonStandIn? StartFromCommandLine(string[] args)
    {
        if (!args.Contains("--udi"))
            return null;
        var daemon = new UdiDaemonStandIn(args.Option("--udi-model") ?? "UDI-STAND-IN", args.Option("--udi-new-version"),
            args.Option("--udi-package")) { Silent = args.Contains("--udi-silent") };
        daemon.Start(args.Option("--udi-socket") ?? DefaultSocketPath);
        Console.WriteLine($"UDI daemon stand-in on {daemon._socketPath}");
        return daemon;
    }

    public void Start(string socketPath = DefaultSocketPath)
    {
        File.Delete(socketPath);
        _socketPath = socketPath;
        _server = new StandInSocketServer(ServeAsync);
        _server.Listen(new UnixDomainSocketEndPoint(socketPath));
    }

    private async Task ServeAsync(Stream stream)
    {
        var connection = new StandInHttpConnection(stream);
        while (await connection.ReadRequestAsync() is { } request)
        {
            if (!request.Headers.TryGetValue("Authorization", out var auth) || auth.Length <= "Bearer ".Length)
                await connection.WriteAsync(new StandInReply(401, new JsonObject()));
            else if (request.Method == "GET" && request.Path == "/v1/udi/events/subscribe")
            {
                await StreamEventsAsync(stream, connection, request.Query.GetValueOrDefault("uuid") ?? "");
                return;
            }
            else
                await connection.WriteAsync(Handle(request));
        }
    }

    private StandInReply Handle(StandInRequest request)
    {
        var segments = request.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        switch (request.Method, request.Path)
        {
            case ("GET", "/v1/device/product/model"):
                return new StandInReply(200, new JsonObject { ["value"] = _model });
            case ("POST", "/v1/udi/events/add/list"):
                return ChangeSubscriptions(request.Body, add: true);
            case ("POST", "/v1/udi/events/remove"):
                return ChangeSubscriptions(request.Body, add: false);
            case ("POST", _) when segments is ["v1", "ota", ("canupdate" or "download" or "install") and var topic, var app]:
                if (!Silent)
                    AnswerOta(request.Path, topic, app);
                return new StandInReply(200, new JsonObject());
            default:
                return new StandInReply(404, new JsonObject());
        }
    }

    private StandInReply ChangeSubscriptions(string body, bool add)
    {
        var list = JsonNode.Parse(body);
        var uuid = list?["uuid"]?.GetValue<string>();
        if (uuid is null)
            return new StandInReply(400, new JsonObject());
        lock (_gate)
        {
            var subscriber = GetSubscriber(uuid);
            foreach (var topic in list!["events"]?.AsArray().Select(e => e!.GetValue<string>()) ?? [])
                if (add)
                    subscriber.Topics.Add(topic);
                else
                    subscriber.Topics.Remove(topic);
        }

        return new StandInReply(200, new JsonObject());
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
    private async Task StreamEventsAsync(Stream stream, StandInHttpConnection connection, string uuid)
    {
        await stream.WriteAsync(Encoding.UTF8.GetBytes(
            "HTTP/1.1 200 OK\r\nContent-Type: text/event-stream\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n"));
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
            while (await connection.ReadAsync() > 0)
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

    public void Dispose()
    {
        _server?.Dispose();
        if (_socketPath is not null)
            File.Delete(_socketPath);
    }

    private sealed class Subscriber
    {
        public HashSet<string> Topics { get; } = new();

        public StringBuilder Pending { get; } = new();

        public Stream? Stream { get; set; }
    }
}
