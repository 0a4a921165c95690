using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using CalleLio;
using CalleLio.Configuration;
using CalleLio.Context;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Logging;
using CalleLio.Platforms;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;

// The tests share the UDI socket, the open-service record, the IPC pipe names and the static UI commands, so they
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvaRix.Tests;

/// <summary>
/// The program's context and services as the tests join CalleLio, each on a folder of its own.
/// <see cref="Log.Initialize"/> takes effect once per process, so the test assembly joins CalleLio once, before any
/// test runs, with its log folder under <see cref="LogRoot"/>.
/// </summary>
internal static class TestSupport
{
    public static readonly string LogRoot = Directory.CreateTempSubdirectory("fenvarix-log").FullName;

    [ModuleInitializer]
    internal static void JoinCalleLioOnce()
    {
        new ServiceCollection().AddCalleLio(CreateContext(LogRoot));
    }

    /// <summary>
    /// The context with the settings file, the log and the temp folder in <paramref name="root"/>.
    /// </summary>
    public static CalleLioContext CreateContext(string root) => new()
    {
        AppCode = "FenvaRixTest",
        ProduceName = "FenvaRixTest",
        ProduceDisplayName = "FenvaRixTest",
        PathContext = new VelsatecAiPathContext
        {
            ConfigFilePath = Path.Combine(root, "Configs.coin"),
            LogFilePath = root,
            TempPath = root
        },
        ReporterContext = new VelsatecAiReporterContext { EsSourceType = "linux" },
        CommunicationContext = new VelsatecAiCommunicationContext { UdiToken = "token" }
    };

    /// <summary>
    /// The services as AddCalleLio and the platform services register them on the folder <paramref name="root"/>,
    /// then those <paramref name="addServices"/> adds.
    /// </summary>
    public static ServiceProvider BuildServices(string root, Action<IServiceCollection>? addServices = null)
    {
        var services = new ServiceCollection().AddCalleLio(CreateContext(root)).AddVelsatecAiPlatformDependentService();
        addServices?.Invoke(services);
        return services.BuildServiceProvider();
    }
}

/// <summary>
/// A Linux device's classroom network of stand-ins: the edge box known to the device-report cloud, and the local open
/// service and the UDI daemon where given. The program's services on a settings folder of their own reach them as a
/// run does: the Debug test-host settings point the device-report cloud at the cloud stand-in, and the edge box is
/// bound as the device's DF16 unless <c>bindDF16</c> is false.
/// </summary>
public class ClassroomNetwork : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly string _root = Directory.CreateTempSubdirectory("classroom-network").FullName;
    private readonly OpenServiceStandIn? _openService;
    private readonly UdiDaemonStandIn? _udi;
    private readonly Action<IServiceCollection>? _addServices;
    private readonly bool _bindDF16;

    public ClassroomNetwork(OpenServiceStandIn? openService = null, UdiDaemonStandIn? udi = null,
        Action<IServiceCollection>? addServices = null, bool bindDF16 = true)
    {
        (_openService, _udi, _addServices, _bindDF16) = (openService, udi, addServices, bindDF16);
        _udi?.Start(UdiDaemonStandIn.DefaultSocketPath);
        Box.Start();
        Cloud.AddEdgeBox(Box);
        Cloud.Start();
        _openService?.Start();
        Restart();
    }

    public EdgeBoxStandIn Box { get; } = new();

    public GarvifenCloudStandIn Cloud { get; } = new();

    public ServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// What the open service lists: a sensor camera with a 1080p capability and a microphone.
    /// </summary>
    public static JsonObject MediaDevices() => JsonNode.Parse("""
        {"cameraList": [{"id": "cam0", "name": "Smart Camera", "isSensor": true,
                         "capabilities": [{"width": 1920, "height": 1080}]}],
         "microphoneList": [{"id": "mic0", "name": "MIC DEVICE", "console": true}],
         "speakerList": [], "screenList": []}
        """)!.AsObject();

    /// <summary>
    /// Builds the services anew on the same settings file (as a restart of the program does) and sets them up.
    /// </summary>
    public void Restart()
    {
        Services?.Dispose();
        Services = TestSupport.BuildServices(_root, _addServices);
        var debug = Services.GetRequiredService<IConfigurationService>().Debug;
        debug.UseTestEnvironment = true;
        debug.IsUseCustomGarvifenDeviceTestHost = true;
        debug.CustomGarvifenDeviceTestHost = Cloud.BaseUri!.AbsoluteUri;
        debug.IsServerCertificateDisabled = true;
        if (_bindDF16)
            Services.GetRequiredService<IDeviceService>().SetDFDeviceBindingInfo(Box.Msn, "pc-1", true, "test");
    }

    /// <summary>
    /// Awaits, at most 30 s, the available services in which <paramref name="found"/> holds (by default: the bound
    /// DF16 is found); <paramref name="what"/> names what was looked for if it is not.
    /// </summary>
    public async Task<AvailabilityServiceInfo> DiscoverAsync(Func<AvailabilityServiceInfo, bool>? found = null,
        string what = "the bound DF16")
    {
        found ??= services => services.DF16.IsGarvifenExist;
        var environment = Services.GetRequiredService<IEnvironmentService>();
        var deadline = DateTime.Now + Wait;
        AvailabilityServiceInfo available;
        while (!found(available = await environment.GetAvailableServicesAsync()))
        {
            Assert.True(DateTime.Now < deadline, $"{what} was not discovered");
            await Task.Delay(100);
        }

        return available;
    }

    public void Dispose()
    {
        Services.Dispose();
        _openService?.Dispose();
        Cloud.Dispose();
        Box.Dispose();
        _udi?.Dispose();
        Directory.Delete(_root, true);
    }
}
