/*
 * Checks device facts, local media capture, the environment rating and service discovery through
 * services built by TestSupport.BuildServices, each test on a fresh temporary folder. Local
 * servers (OpenServiceStandIn, UdiDaemonStandIn, EdgeBoxStandIn, EdgeBoxMdnsStandIn) are started
 * before the service provider is built. The class's Main also serves as the entry point of a child
 * process that one test starts with a probe flag. Helpers build endpoints, mDNS answer sets and
 * the open service's device JSON. CameraQueryFailingDiscovery and EscapeRecordingContext together
 * let one test see whether an async void handler lets an exception out. The mDNS test runs only
 * where a "v0" interface exists.
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json.Nodes;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Platforms.Media;
using CalleLio.ServiceDiscovery;
using Makaretu.Dns;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;

namespace FenvaRix.Tests;

/// <summary>
/// Device facts, local media capture, the environment check and service discovery (issue 5), through the services
/// as AddCalleLio and the platform services register them.
/// </summary>
public class DeviceEnvironmentTests
{
    /// <summary>
    /// Marker argument: Main returns at once without it, so the entry point does nothing unless the
    /// probe test starts it.
    /// </summary>
    private const string DeviceTypeProbe = "--probe-device-type";

    /// <summary>
    /// Each row gives the cameras of the DF16 group (null means no DF16 at all, "" means a DF16
    /// with no cameras), the local devices, and the expected state and code. For example, "tc01"
    /// with only "mic" rates PartialAvailable 18, but adding a local "camera" makes it Available 0.
    /// </summary>
    [Theory]
    [InlineData("tc01,sc01", "mic", EnvironmentAvailabilityType.Available, 0)]
    [InlineData("tc01", "mic", EnvironmentAvailabilityType.PartialAvailable, 18)]
    [InlineData("tc01", "mic,camera", EnvironmentAvailabilityType.Available, 0)]
    [InlineData("sc01", "mic", EnvironmentAvailabilityType.PartialAvailable, 17)]
    [InlineData("", "mic", EnvironmentAvailabilityType.Unavailable, 16)]
    [InlineData("tc01,sc01", "camera", EnvironmentAvailabilityType.Unavailable, 21)]
    [InlineData(null, "mic,camera", EnvironmentAvailabilityType.Unavailable, 33)]
    public void EnvironmentCheck_RatesTheDF16GroupByCamerasAndMicrophone(string? cameraNames, string devices,
        EnvironmentAvailabilityType state, int errorCode)
    {
        using var services = BuildServices();
        var serviceInfo = new AvailabilityServiceInfo();
        // When null, serviceInfo.DF16 is left as constructed, with no Garvifen endpoint and no
        // cameras.
        if (cameraNames is not null)
        {
            serviceInfo.DF16.Garvifen = EndPoint("df16-1", ServiceEndPointType.DF16ServiceType);
            // RemoveEmptyEntries turns "" into an empty list, so that row has a DF16 with zero
            // cameras rather than one camera named "".
            serviceInfo.DF16.Cameras = cameraNames.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(name => EndPoint(name, ServiceEndPointType.CameraServiceType)).ToList();
        }

        // Any id other than "mic" becomes a camera device.
        var deviceList = devices.Split(',').Select(x => new UniversalMediaDevice
        {
            Id = x,
            Type = x == "mic" ? UniversalMediaDeviceType.Microphone : UniversalMediaDeviceType.Camera
        }).ToList();

        var result = services.GetRequiredService<IEnvironmentService>()
            .GetStandardEnvironmentalAvailability(serviceInfo, deviceList, isUsePowerService: true);

        Assert.Equal((state, errorCode), (result.EnvironmentalState, result.ErrorCode));
    }

    [Fact]
    public void RecordBuilder_TurnsMdnsAnswersIntoDnsServiceInfoAndEndPoint()
    {
        // The answer set includes the A record, so the SRV target resolves to 10.77.0.2.
        var answers = Answers("df16-1", "_edgeBox-df16._tcp", withAddress: true);

        // Both DF15 and DF16 types are accepted, but the answers describe only one DF16 instance,
        // so exactly one item is expected.
        Assert.True(MulticastDNSServiceDiscoveryRecordBuilder.TryBuildRecordItems(
            [ServiceEndPointType.DF15ServiceType, ServiceEndPointType.DF16ServiceType], answers, out var items, out _));
        var info = Assert.Single(items).CreateDnsServiceInfo()!;
        var endPoint = info.ToMdnsServiceEndPoint(ServiceEndPointPriority.MDNS);

        // The type is expected back with a trailing dot, the port as the string "8443", and the
        // address taken from the A record of the SRV target.
        Assert.Equal(("df16-1", "_edgeBox-df16._tcp.", "8443", "10.77.0.2"), (info.Name, info.Type, info.Port, info.HostInfo!.Address));
        // The TXT string "a=b=c" is split at its first '=' only, giving key "a" and value "b=c".
        Assert.Equal("b=c", info.Properties.Single(p => p.Key == "a").Value);
        // The TXT entry "msn=MSN1" is what makes the endpoint match this DF16.
        Assert.True(endPoint.IsMatchedDF16Service("MSN1"));
        // Priority 10 is the value the endpoint gets from ServiceEndPointPriority.MDNS; the sn
        // comes from "sn=SN1"; the URI is built as https from the A address and the SRV port.
        Assert.Equal((10, "SN1", "https://10.77.0.2:8443/"), (endPoint.Priority, endPoint.GetSn(), endPoint.GetServiceUri().ToString()));
    }

    [Fact]
    public void AgentService_MatchesOnlyAGivenSnOrMsn()
    {
        var agent = EndPoint("agent", ServiceEndPointType.AgentServiceType);
        agent.Properties.Add(new ServiceEndPointProperty { Key = "msn", Value = "MSN2" });

        // With no sn given, only the msn decides: "MSN1" does not match the agent's "MSN2", while
        // "MSN2" does.
        Assert.False(agent.IsMatchedAgentService(null, "MSN1"));
        Assert.True(agent.IsMatchedAgentService(null, "MSN2"));
    }

    [Fact]
    public void RecordBuilder_RefusesAnAnswerWithoutTheHostAddress()
    {
        var answers = Answers("df16-1", "_edgeBox-df16._tcp", withAddress: false);
        // An unrelated TXT record is added, and the set must still be refused, because no A record
        // exists for the SRV target.
        answers.Add(new TXTRecord { Name = "other", Strings = ["x=y"] });

        Assert.False(MulticastDNSServiceDiscoveryRecordBuilder.TryBuildRecordItems(
            [ServiceEndPointType.DF16ServiceType], answers, out _, out var message));
        // The builder's message is compared exactly, so changing its text breaks this assertion.
        Assert.Equal("缺少IPv4信息", message);
    }

    [Fact]
    public async Task DeviceService_ReadsTheModelFromUdi()
    {
        using var daemon = new UdiDaemonStandIn("DF-F90U");
        // The daemon listens on its default socket before the services are built, so the device
        // service can reach it.
        daemon.Start(UdiDaemonStandIn.DefaultSocketPath);
        using var services = BuildServices();

        var device = services.GetRequiredService<IDeviceService>();
        // The model arrives asynchronously, so the test polls every 50 ms for up to 10 s before
        // asserting.
        var deadline = DateTime.Now.AddSeconds(10);
        while (device.MachineModel is null && DateTime.Now < deadline)
            await Task.Delay(50);

        // The model "DF-F90U" is expected to count as seventh-generation, flagship and Velsatec
        // all at once.
        Assert.Equal(("DF-F90U", true, true, true), (device.MachineModel, device.Is7GenMachine, device.IsFlagshipDevice, device.IsVelsatecMachine));
    }

    [Fact]
    public async Task DeviceService_TakesTheModelFromTheDeviceTypeArgument()
    {
        // A child process runs this assembly's Main with the probe flag and
        // "--device-type=DF-F70", so the model is taken from that process's arguments, not this
        // one's.
        var probe = Process.Start(new ProcessStartInfo("dotnet",
            ["exec", typeof(DeviceEnvironmentTests).Assembly.Location, DeviceTypeProbe, "--device-type=DF-F70"])
        {
            RedirectStandardOutput = true
        })!;
        // Standard output is read to its end before waiting for exit, so a full pipe cannot block
        // the child.
        var output = await probe.StandardOutput.ReadToEndAsync();
        await probe.WaitForExitAsync();

        // The line Main prints is: the model, Is7GenMachine, IsFlagshipDevice; DF-F70 is
        // seventh-generation but not flagship.
        Assert.Equal("DF-F70 True False", output.Trim());
    }

    [Fact]
    public async Task MediaCapture_OnLinux_ListsDevicesAndCreatesStreamsThroughTheOpenService()
    {
        using var openService = new OpenServiceStandIn(Devices());
        openService.Start();
        using var services = BuildServices();
        var mediaCapture = services.GetRequiredService<IPlatformImplMediaCaptureService>();

        var list = await mediaCapture.GetMediaCaptureDeviceList();
        var camera = list!.CameraList.Single();
        // From mic0 and mic1, the playback-stream choice is expected to be mic1, the MC15 array.
        var microphone = SupportDevices.GetPlaybackStreamMicrophoneInfo(list.MicrophoneList)!;
        var stream = await mediaCapture.CreateStreamAsync(
            new CreateCameraStreamParam { Id = camera.Id, IsSensor = camera.IsSensor, Width = 1920, Height = 1080 },
            new CreateMicrophoneStreamParam { Id = microphone.Id });
        // 3840x2160 is not among the camera's capabilities, which list only 1920x1080, so no
        // stream is expected.
        var refused = await mediaCapture.CreateStreamAsync(
            new CreateCameraStreamParam { Id = camera.Id, Width = 3840, Height = 2160 }, null!);
        var screen = await mediaCapture.CreateScreenStreamAsync(new CreateScreenStreamParam { Id = ":0", Width = 1920, Height = 1080 });
        var firmware = await mediaCapture.GetCameraFirmwareParamAsync();
        var localDevices = await services.GetRequiredService<IDeviceService>().GetLocalMediaDeviceListAsync();

        Assert.Equal(("cam0", "mic1"), (camera.Id, microphone.Id));
        // The open service hands out stream URLs in order: this camera stream gets
        // "/live/stream1", and the screen stream below gets "/live/stream2".
        Assert.Equal((true, 8554, "/live/stream1"), (stream!.EnableSSL, stream.Port, stream.Url));
        Assert.Null(refused);
        Assert.Equal("/live/stream2", screen!.Url);
        // The open service recorded the request body, so the ids actually sent for the first
        // stream can be checked.
        Assert.Equal(("cam0", "mic1"), (openService.Streams[0]["camera"]!["id"]!.GetValue<string>(), openService.Streams[0]["microphone"]!["id"]!.GetValue<string>()));
        Assert.Contains("\"cam0\"", firmware);
        // The local list is expected to hold the two microphones first and then the one camera;
        // the screen is not included.
        Assert.Equal([UniversalMediaDeviceType.Microphone, UniversalMediaDeviceType.Microphone, UniversalMediaDeviceType.Camera],
            localDevices.Select(x => x.Type));
    }

    [Fact]
    public async Task Environment_SchoolBindingComesFromTheOpenService()
    {
        using var openService = new OpenServiceStandIn(Devices(), "IOT-1",
            new JsonObject { ["schoolCode"] = "S001", ["schoolName"] = "First School" });
        openService.Start();
        using var services = BuildServices();
        var environment = services.GetRequiredService<IEnvironmentService>();

        var iotInfo = await services.GetRequiredService<IDeviceService>().GetIotServiceInfoAsync();
        var bound = await environment.HasBoundIotInfoAsync();
        // Clearing School between the two calls makes the second call report unbound, so the
        // binding is expected to be read again on each call.
        openService.School = null;
        var unbound = await environment.HasBoundIotInfoAsync();

        Assert.Equal(("IOT-1", "First School"), (iotInfo!.DeviceId, iotInfo.SchoolInfo!.SchoolName));
        Assert.True(bound);
        Assert.False(unbound);
    }

    /// <summary>
    /// A discovery change with the bound DF16, whose camera query fails: the environment's handler, started on a
    /// context that records what an async void method lets escape to it, lets nothing escape.
    /// </summary>
    [Fact]
    public async Task Environment_DiscoveryChangeWhoseCameraQueryFails_LetsNoExceptionEscape()
    {
        var discovery = new CameraQueryFailingDiscovery();
        // The callback registers CameraQueryFailingDiscovery as the IServiceDiscoveryManager, so
        // the environment service gets this discovery.
        using var services = TestSupport.BuildServices(Directory.CreateTempSubdirectory("device-environment").FullName,
            s => s.AddSingleton<IServiceDiscoveryManager>(discovery));
        // Binding "MSN1" makes the DF16 endpoint raised below the bound one, which leads the
        // handler to query its cameras.
        services.GetRequiredService<IDeviceService>().SetDFDeviceBindingInfo("MSN1", "pc-1", true, "test");
        // Resolved only so the environment service exists and handles the change raised below.
        services.GetRequiredService<IEnvironmentService>();
        var df16 = EndPoint("df16-1", ServiceEndPointType.DF16ServiceType);
        df16.Properties.Add(new ServiceEndPointProperty { Key = "msn", Value = "MSN1" });
        var context = new EscapeRecordingContext();
        var previous = SynchronizationContext.Current;
        // An async void method captures the current context when it starts, posts any exception it
        // lets escape to that context, and then calls OperationCompleted. The context is therefore
        // installed only around Raise.
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            discovery.Raise(df16);
        }
        finally
        {
            // Restored at once so later code on this thread does not run on the recording context.
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        // OperationCompleted fires after any escaped exception has been posted, and Post runs it
        // inline, so Escaped is already set by the time Completed finishes.
        await context.Completed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Null(context.Escaped);
    }

    /// <summary>
    /// The bound DF16 comes back on another port, so the cloud lists as many services as before at a new address:
    /// the cloud discovery reports the change, and the list it handed out before still holds the old services.
    /// </summary>
    [Fact]
    public async Task CloudDiscovery_ReportsServicesThatMovedAndKeepsTheListHandedOutBefore()
    {
        using var network = new ClassroomNetwork();
        // Built directly, not resolved, so only this cloud discovery's own events are observed.
        var cloud = new CloudServiceDiscovery(network.Services.GetRequiredService<IDeviceService>(),
            network.Services.GetRequiredService<IGarvifenDeviceService>());
        var changed = new TaskCompletionSource<IReadOnlyList<ServiceEndPoint>>(TaskCreationOptions.RunContinuationsAsynchronously);
        cloud.EndPointsChanged += (_, e) => changed.TrySetResult(e.ServiceEndPoints);
        cloud.Initialize();
        // The first change after Initialize carries the list for the original box.
        var before = await changed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        // Same Msn, but a new listener on another port, so the cloud lists the same services at a
        // new address.
        using var moved = new EdgeBoxStandIn(network.Box.Msn);
        moved.Start();
        network.Cloud.AddEdgeBox(moved);
        // A new source replaces the completed one before Refresh; the handler reads the captured
        // variable, so it sets this new source.
        changed = new TaskCompletionSource<IReadOnlyList<ServiceEndPoint>>(TaskCreationOptions.RunContinuationsAsynchronously);
        cloud.Refresh();
        var after = await changed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        // All three services are expected at the moved port, while the earlier list still shows
        // the old port, so it was not changed in place.
        Assert.Equal(Enumerable.Repeat(moved.BaseUri!.Port, 3), after.Select(x => x.HostInfo.Port));
        Assert.Equal(Enumerable.Repeat(network.Box.BaseUri!.Port, 3), before.Select(x => x.HostInfo.Port));
    }

    /// <summary>
    /// Runs only inside <c>../shared/in-private-net</c>: the edge box announced by the mDNS stand-in is found by the
    /// program's service discovery, and reached where it was announced (its cameras, through the program's own call).
    /// </summary>
    [PrivateNetFact]
    public async Task ServiceDiscovery_FindsTheEdgeBoxAnnouncedOverMdns()
    {
        using var box = new EdgeBoxStandIn("MSN1");
        // Listening on every address lets the box be reached at whichever private-net address it
        // was announced on.
        box.Start(IPAddress.Any);
        using var announcer = new EdgeBoxMdnsStandIn(EdgeBoxMdnsStandIn.ServicesOf(box));
        announcer.Start();
        using var services = BuildServices();
        // Set before discovery starts, so the HTTPS call to the box below is made with this debug
        // setting.
        services.GetRequiredService<IConfigurationService>().Debug.IsServerCertificateDisabled = true;
        var discovery = services.GetRequiredService<IServiceDiscoveryManager>();
        var changed = new TaskCompletionSource();
        discovery.ServiceEndPointsChanged += (_, e) =>
        {
            // The test waits until a single change carries both a camera and a DF16 service.
            if (e.ServiceEndPoints.Any(x => x.IsCameraService()) && e.ServiceEndPoints.Any(x => x.IsDF16Service()))
                changed.TrySetResult();
        };

        discovery.Initialize();
        await changed.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // Single fails if more than one discovered DF16 matches "MSN1".
        var edgeBox = discovery.GetAllDiscoveredServiceEndPoints().Single(x => x.IsMatchedDF16Service("MSN1"));

        Assert.Equal(((int)ServiceEndPointPriority.MDNS, box.BaseUri!.Port), (edgeBox.Priority, edgeBox.HostInfo.Port));
        // Either veth address is accepted, since the announcement may be resolved on either one.
        Assert.Contains(edgeBox.HostInfo.Address, new[] { "10.77.0.1", "10.77.0.2" });
        var cameras = await discovery.GetDF16CameraInfosAsync(edgeBox);
        Assert.Equal(box.Cameras.Select(c => c.Name), cameras.Select(c => c.Name));
    }

    /// <summary>
    /// The probe run by <see cref="DeviceService_TakesTheModelFromTheDeviceTypeArgument"/>: the test assembly started
    /// with <c>--device-type=</c> joins CalleLio and prints the model it found and whether it is a seventh-generation
    /// and a flagship device.
    /// </summary>
    public static void Main(string[] args)
    {
        if (!args.Contains(DeviceTypeProbe))
            return;
        // Reached only with the probe flag; the services read the "--device-type=" argument of
        // this process.
        using var services = BuildServices();
        var device = services.GetRequiredService<IDeviceService>();
        Console.WriteLine($"{device.MachineModel} {device.Is7GenMachine} {device.IsFlagshipDevice}");
    }

    /// <summary>
    /// Each call gets its own new temporary folder, so settings never carry over between tests.
    /// </summary>
    private static ServiceProvider BuildServices() =>
        TestSupport.BuildServices(Directory.CreateTempSubdirectory("device-environment").FullName);

    private static ServiceEndPoint EndPoint(string name, string type) => new()
    {
        Name = name,
        Type = type,
        HostInfo = new ServiceEndPointHostInfo { Address = "127.0.0.1", Port = 8443 },
    };

    /// <summary>
    /// What an edge box answers for its service: PTR, SRV, TXT and (if asked) the A record of the SRV target.
    /// </summary>
    private static List<ResourceRecord> Answers(string instance, string type, bool withAddress)
    {
        // The instance name is "instance.type.local"; its SRV target is "instance.local", which
        // the optional A record names.
        var service = $"{instance}.{type}.local";
        List<ResourceRecord> answers =
        [
            new PTRRecord { Name = $"{type}.local", DomainName = service },
            new SRVRecord { Name = service, Target = $"{instance}.local", Port = 8443 },
            new TXTRecord { Name = service, Strings = ["sn=SN1", "msn=MSN1", "a=b=c"] },
        ];
        // Without this record the SRV target has no IPv4 address, which is the case the refusal
        // test checks.
        if (withAddress)
            answers.Add(new ARecord { Name = $"{instance}.local", Address = IPAddress.Parse("10.77.0.2") });
        return answers;
    }

    /// <summary>
    /// A sensor camera with a 1080p capability, a plain and an MC15 microphone, no screen of its own.
    /// </summary>
    private static JsonObject Devices() => new()
    {
        ["cameraList"] = new JsonArray(new JsonObject
        {
            ["id"] = "cam0", ["name"] = "Smart Camera", ["isSensor"] = true,
            ["capabilities"] = new JsonArray(new JsonObject { ["width"] = 1920, ["height"] = 1080 }),
        }),
        ["microphoneList"] = new JsonArray(
            new JsonObject { ["id"] = "mic0", ["name"] = "USB Audio", ["console"] = true },
            new JsonObject { ["id"] = "mic1", ["name"] = "Array (MC15)", ["console"] = false }),
        ["speakerList"] = new JsonArray(),
        ["screenList"] = new JsonArray(new JsonObject { ["id"] = ":0", ["name"] = "display" }),
    };

    /// <summary>
    /// Discovers nothing of its own and raises the change it is given; its DF16 camera query fails.
    /// </summary>
    private sealed class CameraQueryFailingDiscovery : IServiceDiscoveryManager
    {
        public event EventHandler<ServiceEndPointsChangedEventArgs>? ServiceEndPointsChanged;

        /// <summary>
        /// The change is raised synchronously on the caller's thread, so the handler starts under
        /// whatever context is current.
        /// </summary>
        public void Raise(params ServiceEndPoint[] endPoints) =>
            ServiceEndPointsChanged?.Invoke(this, new ServiceEndPointsChangedEventArgs(endPoints));

        public void Initialize()
        {
        }

        public IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints(string? caller = null) => [];

        /// <summary>
        /// The failure comes back as a faulted task, so it surfaces where the handler awaits it,
        /// not at the call.
        /// </summary>
        public Task<IReadOnlyList<ServiceEndPoint>> GetDF16CameraInfosAsync(ServiceEndPoint df16ServiceItem) =>
            Task.FromException<IReadOnlyList<ServiceEndPoint>>(new HttpRequestException("the edge box did not answer"));

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs what is posted to it at once, recording the exception that an async void method started on it lets
    /// escape (it is posted here) and when that method completes.
    /// </summary>
    private sealed class EscapeRecordingContext : SynchronizationContext
    {
        public Exception? Escaped { get; private set; }

        public TaskCompletionSource Completed { get; } = new();

        /// <summary>
        /// Runs the callback inline; the exception an async void method posts is rethrown by the
        /// callback and caught here.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state)
        {
            try
            {
                d(state);
            }
            catch (Exception e)
            {
                Escaped = e;
            }
        }

        /// <summary>
        /// Signals the test that the async void method has finished.
        /// </summary>
        public override void OperationCompleted() => Completed.TrySetResult();
    }

    /// <summary>
    /// A fact that is skipped unless the veth pair of <c>../shared/in-private-net</c> is there.
    /// </summary>
    public sealed class PrivateNetFactAttribute : FactAttribute
    {
        public PrivateNetFactAttribute()
        {
            // The fact is skipped when no network interface is named "v0".
            if (!NetworkInterface.GetAllNetworkInterfaces().Any(x => x.Name == "v0"))
                Skip = "mDNS runs only inside ../shared/in-private-net";
        }
    }
}
