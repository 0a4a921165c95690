using System.Text.Json.Nodes;
using CalleLio;
using CalleLio.Configuration;
using CalleLio.Context;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Platforms;
using CommunityToolkit.Mvvm.Input;
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.IpcRouteds.DirectRouteds;
using dotnetCampus.Ipc.Pipes;
using FenvaRix.Account;
using FenvaRix.Avalonia;
using FenvaRix.Services;
using FenvaRix.Update;
using FenvaRix.Workers;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;
using static FenvaRix.Services.SidebarIpcService;

namespace FenvaRix.Tests;

/// <summary>
/// The program (issue 8): the sidebar's pipe served by the sidebar worker on a device bound to a school and a DF16
/// (edge box through the cloud stand-in, open service and UDI daemon stand-ins), the install / uninstall steps, and
/// (<see cref="SingletonProcess"/>) a later start handed to the first. The UDI daemon stand-in sits on the daemon's
/// fixed socket, hence the collection.
/// </summary>
[Collection("UdiDaemonSocket")]
public class ProgramTests : IClassFixture<ProgramTests.Device>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly Device _device;

    public ProgramTests(Device device) => _device = device;

    [Fact]
    public async Task Sidebar_StartsAndStopsARecordOverThePipe()
    {
        var account = _device.Services.GetRequiredService<IVelsatecAccountService>();
        var teacher = (await account.LoginAsync("13800000000", "password", "86", null!)).Data!;
        var sidebar = await _device.ConnectSidebarAsync();

        var start = await sidebar.GetResponseAsync<IpcResponseMessage<SidebarClassStartResult>>("StartRecord",
            new SidebarStartRecordArgument { Token = teacher.Token, UserId = teacher.UserId });
        Assert.True(start!.Success, start.Message);
        Assert.Equal("pc_start_edgebox_df16", start.Data!.StrategyEventId);

        var stop = await sidebar.GetResponseAsync<IpcResponseMessage<SidebarClassEndStatisticsData>>("StopRecord");
        Assert.True(stop!.Success, stop.Message);
        Assert.EndsWith("report/" + start.Data.ClassId, stop.Data!.AlgorithmData!.LandingShowUrl);
    }

    [Fact]
    public async Task Sidebar_IsToldThatADF16IsBound()
    {
        var sidebar = await _device.ConnectSidebarAsync();

        var answer = await sidebar.GetResponseAsync<IpcResponseMessage<DeviceActivationInfoData>>("GetDeviceActivationInfo");

        Assert.True(answer!.Data!.HasDF16Bound);
    }

    [Fact]
    public void InstallThenUninstall_CopyTheAppWithAShortcutThenRemoveThem()
    {
        var root = Directory.CreateTempSubdirectory("update").FullName;
        var package = Directory.CreateDirectory(Path.Combine(root, "package", "Assets")).Parent!.FullName;
        File.WriteAllText(Path.Combine(package, "FenvaRix"), "app");
        File.WriteAllText(Path.Combine(package, "Assets", "Icon.png"), "icon");
        var context = new UpdateContext
        {
            ProduceName = "FenvaRix",
            AppPackageDirectory = package,
            AppCurrentVersionDirectory = Path.Combine(root, "App"),
            ShortcutFile = Path.Combine(root, "applications", "FenvaRix.desktop")
        };

        new UpdateManager(UpdateType.Install) { CustomContext = context }.Execute();
        Assert.Equal("icon", File.ReadAllText(Path.Combine(root, "App", "Assets", "Icon.png")));
        Assert.Contains($"Exec=\"{Path.Combine(root, "App", "FenvaRix")}\"", File.ReadAllText(context.ShortcutFile));

        new UpdateManager(UpdateType.Uninstall) { CustomContext = context }.Execute();
        Assert.False(Directory.Exists(context.AppCurrentVersionDirectory) || File.Exists(context.ShortcutFile));
        Directory.Delete(root, true);
    }

    /// <summary>
    /// The master worker's pipe has a fixed name: no FenvaRix may run on this machine meanwhile.
    /// </summary>
    [Collection(nameof(UICommands))]
    public class SingletonProcess
    {
        [Fact]
        public async Task LaterStart_HandsItsCommandLineToTheMasterWorker()
        {
            using var services = BuildServices(Directory.CreateTempSubdirectory("program").FullName);
            var shown = new TaskCompletionSource<string[]?>(TaskCreationOptions.RunContinuationsAsynchronously);
            UICommands.UIActiveFormOtherProcess = new RelayCommand<string[]>(lines => shown.TrySetResult(lines));
            await ActivatorUtilities.CreateInstance<SingletonProcessMasterWorker>(services).StartAsync(default);

            await new SingletonProcessTransfer().NotifyMasterWorkerAsync();

            Assert.Equal(Environment.GetCommandLineArgs(), await shown.Task.WaitAsync(Wait));
        }
    }

    /// <summary>
    /// The services as the program registers them, on the settings, log and temp folder <paramref name="root"/>.
    /// </summary>
    private static ServiceProvider BuildServices(string root) => new ServiceCollection()
        .AddCalleLio(new CalleLioContext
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
        })
        .AddVelsatecAiPlatformDependentService()
        .AddSingleton<ISidebarIpcService, SidebarIpcService>()
        .AddSingleton<IVelsatecAccountService, VelsatecAccountService>()
        .AddSingleton<VelsatecAccountConfiguration>()
        .BuildServiceProvider();

    /// <summary>
    /// A Linux device bound to a school (open service) and to a DF16 found through the cloud, with the program's
    /// services and its sidebar worker serving the sidebar's pipe, which stays served for the whole test run.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("program").FullName;
        private readonly UdiDaemonStandIn _udi = new("IFP-TEST");
        private readonly EdgeBoxStandIn _box = new();
        private readonly GarvifenCloudStandIn _cloud = new();
        private readonly OpenServiceStandIn _openService = new(JsonNode.Parse("""
            {"cameraList": [{"id": "cam0", "name": "Smart Camera", "isSensor": true,
                             "capabilities": [{"width": 1920, "height": 1080}]}],
             "microphoneList": [{"id": "mic0", "name": "MIC DEVICE", "console": true}],
             "speakerList": [], "screenList": []}
            """)!.AsObject(), "IOT-1", new JsonObject { ["schoolCode"] = "S1", ["schoolName"] = "School" });
        private Task? _sidebarWorker;

        public Device()
        {
            _udi.Start(UdiDaemonStandIn.DefaultSocketPath);
            _box.Start();
            _cloud.AddEdgeBox(_box);
            _cloud.Start();
            _openService.Start();
            Services = BuildServices(_root);
            var debug = Services.GetRequiredService<IConfigurationService>().Debug;
            debug.UseTestEnvironment = true;
            debug.IsUseCustomGarvifenDeviceTestHost = true;
            debug.CustomGarvifenDeviceTestHost = _cloud.BaseUri!.AbsoluteUri;
            debug.IsServerCertificateDisabled = true;
            Services.GetRequiredService<IDeviceService>().SetDFDeviceBindingInfo(_box.Msn, "pc-1", true, "test");
        }

        public ServiceProvider Services { get; }

        /// <summary>
        /// Once the bound DF16 is found, starts the sidebar worker (first call only) and connects as the sidebar.
        /// </summary>
        public async Task<JsonIpcDirectRoutedClientProxy> ConnectSidebarAsync()
        {
            var environment = Services.GetRequiredService<IEnvironmentService>();
            var deadline = DateTime.Now + Wait;
            while (!(await environment.GetAvailableServicesAsync()).DF16.IsGarvifenExist)
            {
                Assert.True(DateTime.Now < deadline, "the bound DF16 was not discovered");
                await Task.Delay(100);
            }

            _sidebarWorker ??= ActivatorUtilities.CreateInstance<SidebarAgencyWorker>(Services).StartAsync(default);
            await _sidebarWorker;
            var sidebar = new JsonIpcDirectRoutedProvider(new IpcProvider("sidebar-" + Guid.NewGuid().ToString("N"),
                new IpcConfiguration()));
            return await sidebar.GetAndConnectClientAsync("FenvaRix_Server_IPC_V1");
        }

        public void Dispose()
        {
            Services.Dispose();
            _openService.Dispose();
            _cloud.Dispose();
            _box.Dispose();
            _udi.Dispose();
            Directory.Delete(_root, true);
        }
    }
}
