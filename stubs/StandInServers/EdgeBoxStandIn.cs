// Stand-in for the edge box (DF16 compute box, a device on the classroom network): its analysis server
// (/api/analyse/...), its CCS agent (/api/ccs/...: activation, OTA, reboot) and its media proxy
// (/api/v1/addStreamProxy), all on one https port of 127.0.0.1, or with --mdns of every address of this machine, where
// the mDNS stand-in announces them. The program finds it through discovery: the Garvifen cloud stand-in hands out its
// service list (GetServiceList) for its msn, and with --mdns the mDNS stand-in announces it.
using System.Net;
using System.Text.Json.Nodes;
using static StandInServers.StandInReply;

namespace StandInServers;

/// <summary>
/// A class the analysis server created, with what the program sent for it.
/// </summary>
public sealed class EdgeBoxClass
{
    public required string Uid { get; init; }

    /// <summary>
    /// Created with the <c>x-env-check</c> header (a test class).
    /// </summary>
    public required bool IsTestClass { get; init; }

    /// <summary>
    /// The create request's body (teacher, school, bizCode, classroomConfigDto…).
    /// </summary>
    public required JsonNode? Request { get; init; }

    /// <summary>
    /// Unix milliseconds; null until started.
    /// </summary>
    public long? StartTime { get; internal set; }

    /// <summary>
    /// Unix milliseconds; null until ended.
    /// </summary>
    public long? EndTime { get; internal set; }
}

/// <summary>
/// A business point the analysis server received for a class.
/// </summary>
public sealed record EdgeBoxBusinessPoint(string ClassUid, string? EventType, long EventTime, JsonNode? EventData);

/// <summary>
/// A camera on the box's network, handed out by <c>/api/analyse/service/discovery</c>.
/// </summary>
public sealed record EdgeBoxCamera(string Name, string Sn, string Rtsp, string? RtspAlg = null);

/// <summary>
/// The edge box. <see cref="Start"/> serves it and returns its address. A class goes created → started →
/// ended by the calls the program makes; health is good while a class is started and not ended; starts are
/// refused while <see cref="RefuseStart"/> is set. The CCS agent is no licence server: it refuses every software
/// activation and reports every software inactive. It runs the offered OTA updates, each status poll moving the
/// download on by <see cref="OtaProgressStep"/> percent.
/// </summary>
public sealed class EdgeBoxStandIn : IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, EdgeBoxClass> _classes = new();
    private readonly List<EdgeBoxBusinessPoint> _businessPoints = new();
    private readonly Dictionary<string, OtaResource> _ota = new();
    private readonly LoopbackHttpServer _server;
    private int _proxyCount;

    public EdgeBoxStandIn(string msn = "DF16STANDIN0001", string sn = "EBSTANDIN0001")
    {
        Msn = msn;
        Sn = sn;
        _server = new LoopbackHttpServer(Handle, https: true);
        Cameras =
        [
            new EdgeBoxCamera("tc-" + msn, "TC-" + msn, $"rtsp://127.0.0.1:8554/{msn}/tc", $"rtsp://127.0.0.1:8554/{msn}/tc-alg"),
            new EdgeBoxCamera("sc-" + msn, "SC-" + msn, $"rtsp://127.0.0.1:8554/{msn}/sc"),
        ];
        OfferUpdate("iot-client_df16", "1.0.0", "1.1.0");
        OfferUpdate("algorithm_df16", "2.3.0", null);
    }

    public string Msn { get; }

    public string Sn { get; }

    /// <summary>
    /// The https address of all three services, once started.
    /// </summary>
    public Uri? BaseUri { get; private set; }

    /// <summary>
    /// When set, <c>PATCH …/{uid}/start</c> is answered with an error code.
    /// </summary>
    public bool RefuseStart { get; set; }

    public int MaxCourseDurationMinutes { get; set; } = 45;

    public double OtaProgressStep { get; set; } = 50;

    public List<EdgeBoxCamera> Cameras { get; }

    /// <summary>
    /// Raised for each business point received.
    /// </summary>
    public event Action<EdgeBoxBusinessPoint>? BusinessPointReceived;

    /// <summary>
    /// Raised for each health check before it is answered, on the thread that answers it: a handler that blocks
    /// holds that reply, while other requests are served.
    /// </summary>
    public event Action? HealthCheckReceived;

    public IReadOnlyList<EdgeBoxClass> Classes
    {
        get
        {
            lock (_gate)
                return _classes.Values.ToList();
        }
    }

    /// <summary>
    /// Serves on 127.0.0.1, or on <paramref name="address"/> (<see cref="IPAddress.Any"/>: where the mDNS stand-in
    /// announces it).
    /// </summary>
    public Uri Start(IPAddress? address = null) => BaseUri = _server.Start(address);

    /// <summary>
    /// With <c>--edge-box</c> on the command line, starts a box (msn from <c>--edge-box-msn=</c>), on every address
    /// of this machine with <c>--mdns</c>; otherwise null.
    /// </summary>
    public static EdgeBoxStandIn? StartFromCommandLine(string[] args)
    {
        if (!args.Contains("--edge-box"))
            return null;
        var msn = args.Option("--edge-box-msn");
        var box = msn is null ? new EdgeBoxStandIn() : new EdgeBoxStandIn(msn);
        var address = args.Contains("--mdns") ? IPAddress.Any : null;
        Console.WriteLine($"Edge box stand-in (msn {box.Msn}) on {box.Start(address)}{(address is null ? "" : " and every address of this machine")}");
        return box;
    }

    /// <summary>
    /// Offers an OTA resource at <paramref name="version"/>, with an update to <paramref name="newVersion"/> if
    /// not null.
    /// </summary>
    public void OfferUpdate(string tag, string version, string? newVersion)
    {
        lock (_gate)
            _ota[tag] = new OtaResource { Version = version, NewVersion = newVersion };
    }

    public string? GetVersion(string tag)
    {
        lock (_gate)
            return _ota.GetValueOrDefault(tag)?.Version;
    }

    /// <summary>
    /// The box's services as DNS-SD records (analysis server, CCS agent, media proxy), as the box announces
    /// them and the cloud hands them out.
    /// </summary>
    public JsonArray GetServiceList() =>
        [Service("df16-" + Msn, "_edgeBox-df16._tcp."), Service("agent-" + Msn, "_edgeBoxAgent._tcp."),
            Service("media-" + Msn, "_edgeBox-media._tcp.")];

    private JsonObject Service(string name, string type) =>
        DnsService(name, type, BaseUri!.Port, new JsonObject { ["sn"] = Sn, ["msn"] = Msn });

    private static JsonObject DnsService(string name, string type, int port, JsonObject properties) => new()
    {
        ["name"] = name,
        ["type"] = type,
        ["domain"] = "local",
        ["host"] = name + ".local",
        ["port"] = port.ToString(),
        ["fullName"] = $"{name}.{type}local.",
        ["hostInfo"] = new JsonObject { ["host"] = name + ".local", ["address"] = "127.0.0.1" },
        ["properties"] = new JsonArray(properties.Where(p => p.Value is not null)
            .Select(p => (JsonNode)new JsonObject { ["key"] = p.Key, ["value"] = p.Value!.DeepClone() }).ToArray()),
    };

    private StandInReply Handle(StandInRequest request)
    {
        var segments = request.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments is [.., "healthCheck"])
            HealthCheckReceived?.Invoke();
        lock (_gate)
        {
            return (request.Method, segments) switch
            {
                ("POST", ["api", "analyse", "course", "create_virtual_class"]) => CreateClass(request),
                ("PATCH", ["api", "analyse", "course", var uid, "start"]) => StartClass(uid),
                ("PATCH", ["api", "analyse", "course", var uid, "end"]) => EndClass(uid),
                ("GET", ["api", "analyse", "course", var uid, "healthCheck"]) => CheckHealth(uid),
                ("GET", ["api", "analyse", "course", "check", "effective", var uid]) => CheckEffective(uid),
                ("POST", ["api", "analyse", "course", var uid, "businessPoint"]) => AddBusinessPoint(uid, request.Json),
                ("GET", ["api", "analyse", "service", "discovery"]) => Garvifen(0, null, new JsonArray(Cameras
                    .Select(c => (JsonNode)DnsService(c.Name, "_camera._tcp.", 8554,
                        new JsonObject { ["sn"] = c.Sn, ["rtsp"] = c.Rtsp, ["rtsp-alg"] = c.RtspAlg })).ToArray())),
                ("POST", ["api", "ccs", "software", "activation"]) => Activate(request.Json),
                ("GET", ["api", "ccs", "software", "activation"]) => ActivationStatus(request.Query.GetValueOrDefault("softwareCode")),
                ("GET", ["api", "ccs", "service", "invoke", "iot-client", "v1", "ota", var action]) =>
                    Ota(action, request.Query.GetValueOrDefault("resourceTag")),
                ("GET", ["api", "ccs", "service", "invoke", "iot-client", "v1", "ccs", "device", "reboot"]) => Reboot(),
                ("POST", ["api", "v1", "addStreamProxy"]) => AddStreamProxy(request.Json),
                _ => new StandInReply(404, new JsonObject { ["message"] = "no such path: " + request.Path }),
            };
        }
    }

    #region analysis server

    private static long Now => DateTimeOffset.Now.ToUnixTimeMilliseconds();

    private StandInReply CreateClass(StandInRequest request)
    {
        var uid = $"vc-{Msn}-{_classes.Count + 1}";
        _classes[uid] = new EdgeBoxClass
        {
            Uid = uid,
            IsTestClass = request.Headers.ContainsKey("x-env-check"),
            Request = request.Json,
        };
        return Garvifen(0, null, new JsonObject { ["virtualClassUid"] = uid, ["maxCourseDurationMinutes"] = MaxCourseDurationMinutes });
    }

    private StandInReply StartClass(string uid)
    {
        if (!_classes.TryGetValue(uid, out var course))
            return Garvifen(40401, "class not found: " + uid);
        if (RefuseStart)
            return Garvifen(50301, "the analysis server refuses to start " + uid);
        if (course.StartTime is not null)
            return Garvifen(40901, "class already started: " + uid);
        course.StartTime = Now;
        return Garvifen(0, null, new JsonObject { ["virtualClassUid"] = uid, ["classStartTime"] = course.StartTime, ["serverTime"] = Now });
    }

    /// <summary>
    /// The algorithm data come from the business points of the class: words are the characters of their
    /// <c>record_text</c>, speech time the sum of their <c>start_time</c>..<c>end_time</c> spans.
    /// </summary>
    private StandInReply EndClass(string uid)
    {
        if (!_classes.TryGetValue(uid, out var course))
            return Garvifen(40401, "class not found: " + uid);
        if (course.StartTime is null)
            return Garvifen(40902, "class not started: " + uid);
        course.EndTime ??= Now;
        var points = _businessPoints.Where(p => p.ClassUid == uid).Select(p => p.EventData).ToList();
        long words = points.Sum(d => (long)(Text(d, "record_text")?.Length ?? 0));
        long speechMs = points.Sum(d => Number(d, "end_time") - Number(d, "start_time") is var span and > 0 ? span : 0);
        var minutes = TimeSpan.FromMilliseconds(course.EndTime.Value - course.StartTime.Value).TotalMinutes;
        return Garvifen(0, null, new JsonObject
        {
            ["classStartTime"] = course.StartTime,
            ["classEndTime"] = course.EndTime,
            ["algorithmDataShow"] = new JsonObject
            {
                ["speechTotalTime"] = speechMs / 1000,
                ["speechWordCount"] = words,
                ["speechRate"] = minutes > 0 ? (long)(words / minutes) : 0,
                ["landingShowUrl"] = new Uri(BaseUri!, "report/" + uid).AbsoluteUri,
            },
        });
    }

    private static string? Text(JsonNode? data, string name) =>
        data is JsonObject o && o[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    private static long Number(JsonNode? data, string name) =>
        data is JsonObject o && o[name] is JsonValue v && v.TryGetValue<long>(out var n) ? n : 0;

    private StandInReply CheckHealth(string uid)
    {
        if (!_classes.TryGetValue(uid, out var course))
            return Garvifen(40401, "class not found: " + uid);
        var health = course.StartTime is not null && course.EndTime is null;
        return Garvifen(0, health ? null : "class is not being recorded", new JsonObject { ["health"] = health });
    }

    private StandInReply CheckEffective(string uid)
    {
        if (!_classes.TryGetValue(uid, out var course))
            return Garvifen(40401, "class not found: " + uid);
        var count = _businessPoints.Count(p => p.ClassUid == uid);
        return Garvifen(0, null, new JsonObject
        {
            ["effective"] = course.EndTime is not null && count > 0,
            ["businessPointCount"] = count,
        });
    }

    private StandInReply AddBusinessPoint(string uid, JsonNode? body)
    {
        if (!_classes.TryGetValue(uid, out var course) || course.StartTime is null || course.EndTime is not null)
            return Garvifen(40903, "class is not being recorded: " + uid);
        var point = new EdgeBoxBusinessPoint(uid, Text(body, "eventType"), Number(body, "eventTime"), body?["eventData"]?.DeepClone());
        _businessPoints.Add(point);
        ThreadPool.QueueUserWorkItem(_ => BusinessPointReceived?.Invoke(point));
        return Garvifen(0, null);
    }

    #endregion

    #region CCS agent

    private static StandInReply Ccs(int code, string message, JsonNode? data = null) =>
        new(200, new JsonObject { ["code"] = code, ["message"] = message, ["data"] = data });

    /// <summary>
    /// A licence server is not rebuilt: every activation is refused, and nothing is recorded.
    /// </summary>
    private static StandInReply Activate(JsonNode? body) =>
        Ccs(40301, $"activation of {Text(body, "softwareCode")} refused: this stand-in grants no licence");

    private StandInReply ActivationStatus(string? softwareCode)
    {
        if (string.IsNullOrWhiteSpace(softwareCode))
            return Ccs(40001, "softwareCode is required");
        return Ccs(0, "success", new JsonObject
        {
            ["softwareActivate"] = new JsonObject
            {
                ["msn"] = Msn,
                ["softwareCode"] = softwareCode,
                ["activationStatus"] = "INACTIVE",
            },
            ["extend"] = new JsonObject { ["systemDateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["ccsVersion"] = "1.0.0" },
        });
    }

    private StandInReply Ota(string action, string? tag)
    {
        if (action == "get_current_versions")
            return Ccs(0, "success", new JsonArray(_ota.Select(r =>
                (JsonNode)new JsonObject { ["tag"] = r.Key, ["version"] = r.Value.Version }).ToArray()));
        if (action == "check_update")
            return Ccs(0, "success", new JsonArray(_ota.Where(r => r.Value.NewVersion is not null).Select(r =>
                (JsonNode)new JsonObject { ["tag"] = r.Key, ["currentVersion"] = r.Value.Version, ["newVersion"] = r.Value.NewVersion }).ToArray()));
        if (tag is null || !_ota.TryGetValue(tag, out var resource))
            return Ccs(40401, "no such resource: " + tag);
        switch (action)
        {
            case "start_update":
                if (resource.NewVersion is null)
                    return Ccs(40402, $"{tag} is up to date");
                resource.Progress = 0;
                return Ccs(0, "success", new JsonObject { ["tag"] = tag, ["status"] = 1, ["downloadProgress"] = 0 });
            case "check_update_status":
                if (resource.Progress is not { } progress)
                    return Ccs(40403, $"no update of {tag} is running");
                progress = Math.Min(100, progress + OtaProgressStep);
                resource.Progress = progress;
                if (progress >= 100 && resource.NewVersion is not null)
                {
                    resource.Version = resource.NewVersion;
                    resource.NewVersion = null;
                }

                return Ccs(0, "success", new JsonObject { ["tag"] = tag, ["code"] = progress >= 100 ? 0 : 1, ["downloadProgress"] = progress });
            default:
                return Ccs(40400, "no such OTA action: " + action);
        }
    }

    private StandInReply Reboot() => Ccs(0, "success", new JsonObject { ["msn"] = Msn, ["reboot"] = true });

    private sealed class OtaResource
    {
        public required string Version { get; set; }

        public string? NewVersion { get; set; }

        /// <summary>
        /// Percent of the running update; null when none runs.
        /// </summary>
        public double? Progress { get; set; }
    }

    #endregion

    /// <summary>
    /// Every rtsp source asked for rtsps is forwarded (numbered in order); other sources fail one by one.
    /// </summary>
    private StandInReply AddStreamProxy(JsonNode? body)
    {
        if (body?["param"]?["proxyMediaList"] is not JsonArray sources)
            return new StandInReply(400, new JsonObject { ["code"] = 400, ["message"] = "param.proxyMediaList is required" });
        var answers = new JsonArray();
        foreach (var source in sources)
        {
            var url = Text(source, "url");
            var types = (source?["proxyType"] as JsonArray)?.Select(t => t?.GetValue<string>()).ToList() ?? [];
            if (url is null || !url.StartsWith("rtsp://") || !types.Contains("rtsps"))
            {
                answers.Add(new JsonObject { ["code"] = 1, ["message"] = "cannot forward " + url, ["sourceUrl"] = url });
                continue;
            }

            var path = $"proxy/{++_proxyCount}";
            answers.Add(new JsonObject
            {
                ["code"] = 0,
                ["message"] = "success",
                ["sourceUrl"] = url,
                ["rtsps"] = new JsonObject { ["user"] = "proxy", ["password"] = Sn, ["port"] = 8322, ["url"] = path },
                ["flvs"] = new JsonObject { ["port"] = 8080, ["url"] = path + ".flv" },
            });
        }

        return new StandInReply(200, new JsonObject { ["code"] = 0, ["message"] = "success", ["proxyMediaList"] = answers });
    }

    public void Dispose() => _server.Dispose();
}
