/*
 * Exercises the local JSON-RPC WebSocket server end to end. It builds services through TestSupport
 * over a temp root, initializes the server, reads the ports it wrote to config.ini, and talks to
 * it over a plain and a TLS client socket. Separate tests check that the port record service
 * writes its [Server] section on a line of its own, and that the call provider still answers a
 * capture call whose capture service throws. The helpers send one text frame and reassemble reply
 * frames into a JSON element. Two stub classes stand in for capture and discovery.
 */
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using CalleLio.HttpService;
using CalleLio.Platforms.Media;
using CalleLio.Platforms.WebSocket;
using CalleLio.ServiceDiscovery;
using CalleLio.Utils;
using CalleLio.WebSocket;
using CalleLio.WebSocket.Call;
using CalleLio.WebSocket.Models;
using Microsoft.Extensions.DependencyInjection;
using WebSocketSharp.Server;

namespace FenvaRix.Tests;

/// <summary>
/// The local JSON-RPC WebSocket API (issue 7), started as the program starts it and reached through the ports it
/// records. Service discovery is the only part replaced: a manager that reports a change when the test asks.
/// </summary>
public class WebSocketTests
{
    [Fact]
    public async Task Server_AnswersQueriesCallsSubscriptionsAndMalformedRequests()
    {
        // True only when this test wrote the certificate, so the finally block deletes nothing it
        // did not create.
        var createdCertificate = EnsureServerCertificate();
        var root = Directory.CreateTempSubdirectory("websocket").FullName;
        var discovery = new ChangingServiceDiscoveryManager();
        // The stub is registered as the discovery singleton, so the server's subscription hears
        // RaiseChanged.
        var services = TestSupport.BuildServices(root, s => s.AddSingleton<IServiceDiscoveryManager>(discovery));
        try
        {
            var server = services.GetRequiredService<IVelsatecAiWebSocketServer>();
            server.Initialize();
            // Ports are read only after Initialize, because the server records them during
            // startup.
            var (port, securePort) = ReadRecordedPorts();
            using var ws = await ConnectAsync($"ws://127.0.0.1:{port}/");
            using var wss = await ConnectAsync($"wss://127.0.0.1:{securePort}/");

            var modules = await RequestAsync(ws, """{"jsonrpc":"2.0","id":1,"method":"Query","params":{"path":["Modules"]}}""");
            Assert.Equal(0, modules.GetProperty("errorCode").GetInt32());
            Assert.False(modules.GetProperty("data").GetProperty("ClassAI").GetProperty("Availability").GetBoolean());
            var dnssd = await RequestAsync(ws, """{"jsonrpc":"2.0","id":2,"method":"Query","params":{"path":["Dnssd"]}}""");
            Assert.Equal(JsonValueKind.Array, dnssd.GetProperty("data").GetProperty("Services").ValueKind);

            // The subscribe request has no params; the method name itself names the topic and the
            // event.
            var subscribed = await RequestAsync(ws, """{"jsonrpc":"2.0","id":3,"method":"Subscribe/Dnssd/ServicesChanged"}""");
            Assert.Equal(0, subscribed.GetProperty("errorCode").GetInt32());
            // The event fires synchronously on this thread, so the next frame on ws should be the
            // notification, not a reply.
            discovery.RaiseChanged();
            var notification = await ReceiveAsync(ws);
            Assert.Equal("Event/Dnssd", notification.GetProperty("method").GetString());
            Assert.Equal("ServicesChanged", notification.GetProperty("params").GetProperty("sub_event").GetString());

            const string startClass = """{"jsonrpc":"2.0","id":4,"method":"Call/Feedback","params":{"action":"StartClass","actionParams":{"bizCode":"test_class"}}}""";
            var insecure = await RequestAsync(ws, startClass);
            // The same StartClass call is answered with code 10 and the echoed action on the plain
            // socket. On the secure socket it is refused with code 1101.
            Assert.Equal((10, "StartClass"), (insecure.GetProperty("errorCode").GetInt32(), insecure.GetProperty("action").GetString()));
            var refused = await RequestAsync(wss, startClass);
            Assert.Equal(1101, refused.GetProperty("errorCode").GetInt32());

            // Malformed JSON and a path given as a string instead of an array both come back as a
            // JSON-RPC error object with code -32000. Those replies are read with ReceiveAsync
            // because RequestAsync expects a "result" property.
            await SendAsync(ws, "{not json");
            var malformed = await ReceiveAsync(ws);
            Assert.Equal(-32000, malformed.GetProperty("error").GetProperty("code").GetInt32());
            await SendAsync(ws, """{"jsonrpc":"2.0","id":5,"method":"Query","params":{"path":"Modules"}}""");
            var mistyped = await ReceiveAsync(ws);
            Assert.Equal(-32000, mistyped.GetProperty("error").GetProperty("code").GetInt32());
        }
        finally
        {
            // The services are disposed first so the server shuts down before its certificate and
            // root folder are removed.
            await services.DisposeAsync();
            if (createdCertificate) File.Delete(CertificateManager.ServerCertificatePath);
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public async Task RecordService_StartsTheServerSectionOnALineOfItsOwnAndFindsItLater()
    {
        // This is the same config.ini the server uses. Its contents are saved here and put back in
        // the finally block, or the file is deleted if it did not exist.
        var path = new VelsatecAiPathProvider("CalleLio").GetConfigFilePath("config.ini");
        var saved = File.Exists(path) ? File.ReadAllText(path) : null;
        var root = Directory.CreateTempSubdirectory("websocket").FullName;
        var services = TestSupport.BuildServices(root);
        try
        {
            // There is no trailing newline after "Name=value", so the header must be written on a
            // new line rather than appended to that line.
            File.WriteAllText(path, "[Other]\nName=value");
            var record = services.GetRequiredService<IPlatformImplWebSocketRecordService>();
            // The plain port is recorded first, then the secure one. The second call must reuse
            // the [Server] section the first created.
            record.Record(1234, false);
            record.Record(1235, true);

            var lines = File.ReadAllLines(path);
            Assert.Equal(["[Other]", "Name=value", "[Server]"], lines[..3]);
            Assert.Contains("WebSocketPort=1234", lines);
            Assert.Contains("WebSocketSecurePort=1235", lines);
        }
        finally
        {
            await services.DisposeAsync();
            if (saved is null) File.Delete(path); else File.WriteAllText(path, saved);
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// A local device capture call whose capture service throws (the camera busy) is answered, with the call's id,
    /// method and action.
    /// </summary>
    [Fact]
    public async Task CaptureLocalDevice_WhenTheCaptureServiceThrows_AnswersTheCall()
    {
        using var services = TestSupport.BuildServices(Directory.CreateTempSubdirectory("websocket").FullName,
            s => s.AddSingleton<IPlatformImplMediaCaptureService>(new BusyCameraCaptureService()));
        var calls = new VelsatecAiWebSocketCallProvider(services);
        calls.Initialize();
        const string request = """{"jsonrpc":"2.0","id":6,"method":"Call/Device","params":{"action":"CaptureLocalDevice","actionParams":{"captureParams":{"camera":{"id":"cam0"}}}}}""";

        // The call parameter carries the parsed request, its raw text and whether it arrived over
        // the secure socket.
        var response = await calls.CallAsync(new VelsatecAiWebSocketCallParam(
            JsonSerializer.Deserialize<VelsatecAiWebSocketCallRequestData<object>>(request)!, request, isSecure: true));

        // The id comes back as the string "6", method and action are echoed, and the thrown
        // capture failure maps to error code 4101.
        Assert.Equal(("6", "Call/Device", "CaptureLocalDevice", 4101),
            (response.Id?.ToString(), response.Method, response.Result!.Action, response.Result.ErrorCode));
    }

    /// <summary>
    /// Puts a self-signed server certificate where <see cref="CertificateManager"/> points if none is there.
    /// </summary>
    private static bool EnsureServerCertificate()
    {
        if (File.Exists(CertificateManager.ServerCertificatePath)) return false;
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Valid from one day before now to one day after, so it is in force throughout the run.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        Directory.CreateDirectory(Path.GetDirectoryName(CertificateManager.ServerCertificatePath)!);
        // Exported as PFX under CertificateManager's password, the same place and password the
        // server reads from.
        File.WriteAllBytes(CertificateManager.ServerCertificatePath,
            certificate.Export(X509ContentType.Pfx, CertificateManager.ServerCertificatePassword));
        return true;
    }

    /// <summary>
    /// Reads the ports from where the server records them for local clients (the [Server] section of config.ini).
    /// </summary>
    private static (int Port, int SecurePort) ReadRecordedPorts()
    {
        var lines = File.ReadAllLines(new VelsatecAiPathProvider("CalleLio").GetConfigFilePath("config.ini"));
        // Takes the first line starting with "name=" and parses what follows. For
        // "WebSocketPort=1234", the slice starts at 14 and gives 1234; a missing key throws.
        int Read(string name) => int.Parse(lines.First(x => x.StartsWith(name + "="))[(name.Length + 1)..]);
        // The process id ties the recorded ports to this test's server rather than a leftover
        // file.
        Assert.Contains($"ProcessId={System.Environment.ProcessId}", lines);
        return (Read("WebSocketPort"), Read("WebSocketSecurePort"));
    }

    private static async Task<ClientWebSocket> ConnectAsync(string uri)
    {
        // The server's behavior fixes the subprotocol a client must offer; it is read from the behavior itself.
        var behaviorType = typeof(IVelsatecAiWebSocketServer).Assembly.GetType("CalleLio.WebSocket.VelsatecAiWebSocketBehavior")!;
        var client = new ClientWebSocket();
        // The true argument lets Activator use a non-public constructor. The client must offer the
        // protocol that instance reports, or the connection is not accepted.
        client.Options.AddSubProtocol(((WebSocketBehavior)Activator.CreateInstance(behaviorType, true)!).Protocol);
        // Every server certificate is accepted, because the test's certificate is self-signed.
        client.Options.RemoteCertificateValidationCallback = (_, _, _, _) => true;
        await client.ConnectAsync(new Uri(uri), CancellationToken.None);
        return client;
    }

    private static async Task<JsonElement> RequestAsync(ClientWebSocket client, string request)
    {
        await SendAsync(client, request);
        // Throws if the reply carries "error" instead of "result".
        return (await ReceiveAsync(client)).GetProperty("result");
    }

    /// <summary>
    /// Sends the whole text as one frame with endOfMessage set.
    /// </summary>
    private static Task SendAsync(ClientWebSocket client, string text) =>
        client.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    private static async Task<JsonElement> ReceiveAsync(ClientWebSocket client)
    {
        // A missing reply fails the test after 30 seconds instead of hanging it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var buffer = new byte[64 * 1024];
        var count = 0;
        ValueWebSocketReceiveResult result;
        do
        {
            // Each read continues after the bytes already received, so one message must fit within
            // the 64 KiB buffer.
            result = await client.ReceiveAsync(buffer.AsMemory(count), timeout.Token);
            count += result.Count;
        } while (!result.EndOfMessage);
        return JsonDocument.Parse(buffer.AsMemory(0, count)).RootElement;
    }

    /// <summary>
    /// A capture service whose camera is busy: creating a stream fails.
    /// </summary>
    private sealed class BusyCameraCaptureService : IPlatformImplMediaCaptureService
    {
        public Task<bool> GetServiceAvailabilityAsync() => Task.FromResult(true);

        public Task<MediaCaptureDeviceList> GetMediaCaptureDeviceList() => Task.FromResult(new MediaCaptureDeviceList());

        public Task<string> GetCameraFirmwareParamAsync() => Task.FromResult("");

        public async Task<CreateStreamResult> CreateStreamAsync(CreateCameraStreamParam cameraParam,
            CreateMicrophoneStreamParam microphoneParam)
        {
            // Yield makes the exception surface when the returned task is awaited, not when the
            // method is called.
            await Task.Yield();
            throw new InvalidOperationException("the camera is busy");
        }

        /// <summary>
        /// Screen streams fail the same way by delegating to CreateStreamAsync.
        /// </summary>
        public Task<CreateStreamResult> CreateScreenStreamAsync(CreateScreenStreamParam screenStreamParam) =>
            CreateStreamAsync(null!, null!);

        public void ReportMediaCaptureDeviceInfoAsync(List<MediaCaptureMicrophoneInfo> microphones,
            List<MediaCaptureCameraInfo> cameras)
        {
        }
    }

    /// <summary>
    /// Discovers nothing and reports a change of the discovered services when asked.
    /// </summary>
    private sealed class ChangingServiceDiscoveryManager : IServiceDiscoveryManager
    {
        public event EventHandler<ServiceEndPointsChangedEventArgs>? ServiceEndPointsChanged;

        /// <summary>
        /// Raises the event with an empty list of end points; does nothing when no handler is
        /// attached.
        /// </summary>
        public void RaiseChanged() => ServiceEndPointsChanged?.Invoke(this, new ServiceEndPointsChangedEventArgs([]));

        public void Initialize()
        {
        }

        public IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints(string? caller = null) => [];

        public Task<IReadOnlyList<ServiceEndPoint>> GetDF16CameraInfosAsync(ServiceEndPoint df16ServiceItem) =>
            Task.FromResult<IReadOnlyList<ServiceEndPoint>>([]);

        public void Dispose()
        {
        }
    }
}
