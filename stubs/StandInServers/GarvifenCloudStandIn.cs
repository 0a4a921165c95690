// Stand-in for the Garvifen cloud on http://127.0.0.1 (the program reaches it through the settings
// Debug.UseTestEnvironment + IsUseCustomGarvifenDeviceTestHost + CustomGarvifenDeviceTestHost): the device-report
// service under /api/device (PC service uploads, DF16 ↔ PC bindings, the service list of a cloud-bound edge box)
// and the account service's is-new-user query (a plain sign-in stand-in).
using System.Text.Json.Nodes;
using static StandInServers.StandInReply;

namespace StandInServers;

/// <summary>
/// The Garvifen cloud. Takes what PCs upload (by device id), keeps the DF16 ↔ PC bindings (by box msn) and hands
/// out the service list of each edge box added with <see cref="AddEdgeBox"/>. As a plain sign-in stand-in it knows
/// no teacher's history, so every teacher with a token counts as a new user.
/// </summary>
public sealed class GarvifenCloudStandIn : IDisposable
{
    public const string IsNewUserPath = "/api/user/teacher/is-new-user";

    private readonly object _gate = new();
    private readonly Dictionary<string, EdgeBoxStandIn> _edgeBoxes = new();
    private readonly Dictionary<string, string> _bindings = new();
    private readonly LoopbackHttpServer _server;

    public GarvifenCloudStandIn()
    {
        _server = new LoopbackHttpServer(Handle);
    }

    public Uri? BaseUri { get; private set; }

    /// <summary>
    /// The PC device id each box msn is bound to.
    /// </summary>
    public IReadOnlyDictionary<string, string> Bindings
    {
        get
        {
            lock (_gate)
                return new Dictionary<string, string>(_bindings);
        }
    }

    public Uri Start() => BaseUri = _server.Start();

    /// <summary>
    /// With <c>--edge-box</c> on the command line, starts a cloud that knows <paramref name="edgeBox"/> (bound to
    /// the PC of <c>--edge-box-bind-pc=</c> if given); otherwise null.
    /// </summary>
    public static GarvifenCloudStandIn? StartFromCommandLine(string[] args, EdgeBoxStandIn? edgeBox)
    {
        if (edgeBox is null)
            return null;
        var cloud = new GarvifenCloudStandIn();
        cloud.AddEdgeBox(edgeBox);
        var pc = args.Option("--edge-box-bind-pc");
        if (pc is not null)
            cloud.Bind(edgeBox.Msn, pc);
        Console.WriteLine($"Garvifen cloud stand-in on {cloud.Start()} (set Debug.UseTestEnvironment, " +
                          "IsUseCustomGarvifenDeviceTestHost and CustomGarvifenDeviceTestHost to it)");
        return cloud;
    }

    /// <summary>
    /// The cloud hands out the box's services for its msn, as a box reports them.
    /// </summary>
    public void AddEdgeBox(EdgeBoxStandIn edgeBox)
    {
        lock (_gate)
            _edgeBoxes[edgeBox.Msn] = edgeBox;
    }

    public void Bind(string msn, string pcDeviceId)
    {
        lock (_gate)
            _bindings[msn] = pcDeviceId;
    }

    private StandInReply Handle(StandInRequest request)
    {
        var segments = request.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // The test environment without a custom host uses /api/device/test; both forms are served.
        if (segments is ["api", "device", "test", ..])
            segments = ["api", "device", .. segments[3..]];
        lock (_gate)
        {
            return (request.Method, segments) switch
            {
                ("POST", ["api", "device", "pc", "upload", "localService"]) => Upload(request.Json),
                ("GET", ["api", "device", "df16", "service", "query-rel", "pc", var pc]) => Garvifen(0, null, new JsonArray(
                    _bindings.Where(b => b.Value == pc).Select(b =>
                        (JsonNode)new JsonObject { ["deviceType"] = 7, ["deviceMsn"] = b.Key }).ToArray())),
                ("GET", ["api", "device", "df16", "service", "query-rel", "df"]) => Garvifen(0, null, new JsonArray(
                    (request.Query.GetValueOrDefault("msnList") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Where(_bindings.ContainsKey).Select(msn =>
                        (JsonNode)new JsonObject { ["dfDeviceMsn"] = msn, ["pcDeviceId"] = _bindings[msn], ["associated"] = true })
                    .ToArray())),
                ("POST", ["api", "device", "df16", "service", "bind", "df16-pc-rel"]) => BindPc(request.Json),
                ("POST", ["api", "device", "df16", "service", "unbind", "df16-pc-rel"]) => UnbindPc(request.Json),
                ("GET", ["api", "device", "df16", "service", "mdns", "from", var msn]) =>
                    Garvifen(0, null, _edgeBoxes.GetValueOrDefault(msn)?.GetServiceList() ?? []),
                ("GET", _) when request.Path == IsNewUserPath => IsNewUser(request.Headers.GetValueOrDefault("token")),
                _ => new StandInReply(404, new JsonObject { ["code"] = 404, ["message"] = "no such path: " + request.Path }),
            };
        }
    }

    private static string? Text(JsonNode? node) =>
        node is JsonValue v && v.TryGetValue<string>(out var s) && !string.IsNullOrWhiteSpace(s) ? s : null;

    private static StandInReply Upload(JsonNode? body)
    {
        if (Text(body?["deviceId"]) is null)
            return new StandInReply(400, new JsonObject { ["code"] = 400, ["message"] = "deviceId is required" });
        return new StandInReply(200, new JsonObject { ["code"] = 0, ["message"] = "success" });
    }

    private StandInReply BindPc(JsonNode? body)
    {
        var pc = Text(body?["deviceId"]);
        var msn = (body?["bindDf16Info"]?["properties"] as JsonArray)?
            .FirstOrDefault(p => Text(p?["key"]) == "msn")?["value"];
        if (pc is null || Text(msn) is not { } boxMsn)
            return Garvifen(40001, "deviceId and the msn of bindDf16Info are required");
        _bindings[boxMsn] = pc;
        return Garvifen(0, null);
    }

    private StandInReply UnbindPc(JsonNode? body)
    {
        var msn = Text(body?["dfDeviceMsn"]);
        if (msn is null || !_bindings.TryGetValue(msn, out var pc) || pc != Text(body?["pcDeviceId"]))
            return Garvifen(40402, $"{msn} is not bound to {Text(body?["pcDeviceId"])}");
        _bindings.Remove(msn);
        return Garvifen(0, null);
    }

    /// <summary>
    /// The account service's reply: code 200 on success; every signed-in teacher is new to a plain sign-in stand-in.
    /// </summary>
    private static StandInReply IsNewUser(string? token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return new StandInReply(200, new JsonObject { ["code"] = 401, ["message"] = "token is required" });
        return new StandInReply(200, new JsonObject
        {
            ["code"] = 200,
            ["message"] = "success",
            ["data"] = true,
        });
    }

    public void Dispose() => _server.Dispose();
}
