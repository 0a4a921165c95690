// Stand-in for the local open service of a Linux device (its media capture and school binding service): the
// media-capture paths /capture/v1/... and the IoT/school info /iot/v1/info over http on 127.0.0.1. Like the real
// service it records how to reach it (protocol, port, exe) in the [MediaCaptureHTTP] section of
// ~/.local/share/Velsatec/Zeus/Data/config.ini, where the program's Linux finder reads it.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace StandInServers;

/// <summary>
/// Serves a device list in the open service's shape (<c>cameraList</c> with <c>isSensor</c> and
/// <c>capabilities</c>, <c>microphoneList</c>, <c>speakerList</c>, <c>screenList</c>) and creates RTSP streams of
/// those devices: a camera must be asked for at one of its capabilities. Every reply is
/// <c>{"code", "message", "data"}</c>, code 0 on success. The record is one file per user, so tests that start
/// this stand-in must not run at the same time (one xunit collection).
/// </summary>
public sealed class OpenServiceStandIn : IDisposable
{
    private readonly object _gate = new();
    private readonly JsonObject _devices;
    private readonly List<JsonObject> _streams = new();
    private readonly LoopbackHttpServer _server;

    /// <param name="devices">The device list (see the class summary).</param>
    /// <param name="iotDeviceId">The device manager's IoT device id; null when the device is not registered.</param>
    /// <param name="school">The bound school (<c>schoolCode</c>, <c>schoolName</c>); null when none is bound.</param>
    public OpenServiceStandIn(JsonObject devices, string? iotDeviceId = null, JsonObject? school = null)
    {
        _devices = devices;
        IotDeviceId = iotDeviceId;
        School = school;
        _server = new LoopbackHttpServer(Handle);
    }

    public string? IotDeviceId { get; set; }

    public JsonObject? School { get; set; }

    /// <summary>
    /// The port the created RTSP streams are served on.
    /// </summary>
    public int RtspPort { get; set; } = 8554;

    /// <summary>
    /// Where the service's record is written.
    /// </summary>
    public static string RecordFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velsatec", "Zeus", "Data", "config.ini");

    /// <summary>
    /// The streams created so far: the request's <c>camera</c>/<c>microphone</c>/<c>screen</c> and the
    /// <c>result</c> returned for it.
    /// </summary>
    public IReadOnlyList<JsonObject> Streams
    {
        get
        {
            lock (_gate)
                return _streams.ToList();
        }
    }

    /// <summary>
    /// Serves on a free port and writes the record; returns the address.
    /// </summary>
    public Uri Start()
    {
        var uri = _server.Start();
        Directory.CreateDirectory(Path.GetDirectoryName(RecordFilePath)!);
        File.WriteAllText(RecordFilePath,
            $"[MediaCaptureHTTP]\nprotocol=http\nport={uri.Port}\nexe={Process.GetCurrentProcess().ProcessName}\n");
        return uri;
    }

    /// <summary>
    /// With <c>--open-service</c> on the command line, starts a service with the device list of the JSON file
    /// <c>--open-service-devices=</c> (else the cameras, microphones and display this machine has), the IoT device
    /// id <c>--open-service-iot-device-id=</c> and the school <c>--open-service-school-code=</c> /
    /// <c>--open-service-school-name=</c>; otherwise returns null.
    /// </summary>
    public static OpenServiceStandIn? StartFromCommandLine(string[] args)
    {
        if (!args.Contains("--open-service"))
            return null;
        var devicesFile = args.Option("--open-service-devices");
        var devices = devicesFile is null ? ReadMachineDevices() : JsonNode.Parse(File.ReadAllText(devicesFile))!.AsObject();
        var schoolCode = args.Option("--open-service-school-code");
        var service = new OpenServiceStandIn(devices, args.Option("--open-service-iot-device-id"),
            schoolCode is null ? null : new JsonObject { ["schoolCode"] = schoolCode, ["schoolName"] = args.Option("--open-service-school-name") });
        Console.WriteLine($"Open service stand-in on {service.Start()} (record in {RecordFilePath})");
        return service;
    }

    /// <summary>
    /// Video4Linux cameras (no capabilities: those need the device), ALSA capture devices and the X display.
    /// </summary>
    private static JsonObject ReadMachineDevices()
    {
        var cameras = Directory.Exists("/sys/class/video4linux")
            ? Directory.GetDirectories("/sys/class/video4linux").Select(d => (JsonNode)new JsonObject
            {
                ["id"] = "/dev/" + Path.GetFileName(d),
                ["name"] = File.ReadAllText(Path.Combine(d, "name")).Trim(),
                ["isSensor"] = false,
                ["capabilities"] = new JsonArray(),
            }).ToArray()
            : [];
        // Lines of /proc/asound/pcm look like "00-00: ALC892 Analog : ALC892 Analog : playback 1 : capture 1".
        var microphones = File.Exists("/proc/asound/pcm")
            ? File.ReadAllLines("/proc/asound/pcm").Where(l => l.Contains("capture")).Select((l, i) => (JsonNode)new JsonObject
            {
                ["id"] = "hw:" + string.Join(",", l[..5].Split('-').Select(int.Parse)),
                ["name"] = l.Split(':')[1].Trim(),
                ["console"] = i == 0,
                ["communications"] = i == 0,
                ["multimedia"] = i == 0,
            }).ToArray()
            : [];
        var display = Environment.GetEnvironmentVariable("DISPLAY");
        return new JsonObject
        {
            ["cameraList"] = new JsonArray(cameras),
            ["microphoneList"] = new JsonArray(microphones),
            ["speakerList"] = new JsonArray(),
            ["screenList"] = display is null ? new JsonArray() : new JsonArray(new JsonObject { ["id"] = display, ["name"] = "X display " + display }),
        };
    }

    private StandInReply Handle(StandInRequest request)
    {
        lock (_gate)
        {
            return (request.Method, request.Path) switch
            {
                ("GET", "/capture/v1/devices") => Reply(_devices.DeepClone()),
                ("GET", "/capture/v1/cam/firmware/param") => FirmwareParam(),
                ("POST", "/capture/v1/camera_and_mic") => CreateStream(request.Json, "camera", "microphone"),
                ("POST", "/capture/v1/screen") => CreateStream(request.Json, "screen"),
                ("GET", "/iot/v1/info") => Reply(new JsonObject
                {
                    ["iotDeviceId"] = IotDeviceId,
                    ["schoolInfo"] = School?.ToJsonString(),
                }),
                _ => new StandInReply(404, new JsonObject { ["code"] = 404, ["message"] = "no such path" }),
            };
        }
    }

    /// <summary>
    /// The firmware parameters of the device's own (sensor) cameras, as JSON text.
    /// </summary>
    private StandInReply FirmwareParam()
    {
        var sensors = _devices["cameraList"]!.AsArray().Where(c => c!["isSensor"]?.GetValue<bool>() == true).ToArray();
        return sensors.Length == 0
            ? Error("no sensor camera")
            : Reply(new JsonArray(sensors.Select(c => (JsonNode)new JsonObject
            {
                ["id"] = c!["id"]!.DeepClone(),
                ["name"] = c["name"]?.DeepClone(),
                ["capabilities"] = c["capabilities"]?.DeepClone(),
            }).ToArray()).ToJsonString());
    }

    /// <summary>
    /// Each named part present in the request must name a listed device (a camera also one of its capabilities);
    /// at least one part must be present.
    /// </summary>
    private StandInReply CreateStream(JsonNode? body, params string[] parts)
    {
        var requested = parts.Where(p => body?[p] is not null).ToList();
        if (requested.Count == 0)
            return Error("no device given");
        foreach (var part in requested)
        {
            var id = body![part]!["id"]?.GetValue<string>();
            var device = _devices[part + "List"]!.AsArray().FirstOrDefault(d => d!["id"]?.GetValue<string>() == id);
            if (device is null)
                return Error($"no {part} with id {id}");
            if (part == "camera" && !device["capabilities"]!.AsArray().Any(c =>
                    c!["width"]!.GetValue<int>() == body[part]!["width"]?.GetValue<int>() &&
                    c["height"]!.GetValue<int>() == body[part]!["height"]?.GetValue<int>()))
                return Error($"camera {id} has no capability {body[part]!["width"]}x{body[part]!["height"]}");
        }

        var result = new JsonObject
        {
            ["enableSSL"] = body!["enableSSL"]?.GetValue<bool>() ?? true,
            ["user"] = "user" + (_streams.Count + 1),
            ["password"] = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)),
            ["port"] = RtspPort,
            ["url"] = $"/live/stream{_streams.Count + 1}",
        };
        var stream = new JsonObject { ["result"] = result.DeepClone() };
        foreach (var part in requested)
            stream[part] = body[part]!.DeepClone();
        _streams.Add(stream);
        return Reply(result);
    }

    private static StandInReply Reply(JsonNode? data) =>
        new(200, new JsonObject { ["code"] = 0, ["message"] = "success", ["data"] = data });

    private static StandInReply Error(string message) =>
        new(200, new JsonObject { ["code"] = 1, ["message"] = message });

    public void Dispose()
    {
        _server.Dispose();
        File.Delete(RecordFilePath);
    }
}
