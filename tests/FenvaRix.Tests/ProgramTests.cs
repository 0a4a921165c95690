using System.Text.Json.Nodes;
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
using Sytazo.Net.WebServices.Account;
using static FenvaRix.Services.SidebarIpcService;

namespace FenvaRix.Tests;

/// <summary>
/// The program (issue 8): the sidebar's pipe served by the sidebar worker on a device bound to a school and a DF16
/// (edge box through the cloud stand-in, open service and UDI daemon stand-ins), the install / uninstall steps, and
/// (<see cref="SingletonProcess"/>) a later start handed to the first.
/// </summary>
public class ProgramTests : IClassFixture<ProgramTests.Device>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly Device _device;

    public ProgramTests(Device device) => _device = device;

    [Fact]
    public async Task Sidebar_StartsAndStopsARecordOverThePipe()
    {
        // The sidebar signs the teacher in through a sign-in client of its own, not through the program's.
        var token = (await new AccountWebService().LoginAsync("13800000000", "password", null)).Data!;
        var sidebar = await _device.ConnectSidebarAsync();

        var start = await sidebar.GetResponseAsync<IpcResponseMessage<SidebarClassStartResult>>("StartRecord",
            new SidebarStartRecordArgument { Token = token, UserId = "" });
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
            using var services = TestSupport.BuildServices(Directory.CreateTempSubdirectory("program").FullName, AddProgramServices);
            var shown = new TaskCompletionSource<string[]?>(TaskCreationOptions.RunContinuationsAsynchronously);
            UICommands.UIActiveFormOtherProcess = new RelayCommand<string[]>(lines => shown.TrySetResult(lines));
            await ActivatorUtilities.CreateInstance<SingletonProcessMasterWorker>(services).StartAsync(default);

            await new SingletonProcessTransfer().NotifyMasterWorkerAsync();

            Assert.Equal(Environment.GetCommandLineArgs(), await shown.Task.WaitAsync(Wait));
        }
    }

    /// <summary>
    /// The program's own services, registered as the program registers them after CalleLio's.
    /// </summary>
    private static void AddProgramServices(IServiceCollection services) => services
        .AddSingleton<ISidebarIpcService, SidebarIpcService>()
        .AddSingleton<IVelsatecAccountService, VelsatecAccountService>()
        .AddSingleton<VelsatecAccountConfiguration>();

    /// <summary>
    /// A Linux device bound to a school (open service) and to a DF16 found through the cloud, with the program's
    /// services and its sidebar worker serving the sidebar's pipe, which stays served for the whole test run.
    /// </summary>
    public sealed class Device() : ClassroomNetwork(new OpenServiceStandIn(MediaDevices(), "IOT-1",
        new JsonObject { ["schoolCode"] = "S1", ["schoolName"] = "School" }), new UdiDaemonStandIn("IFP-TEST"), AddProgramServices)
    {
        private Task? _sidebarWorker;

        /// <summary>
        /// Once the bound DF16 is found, starts the sidebar worker (first call only) and connects as the sidebar.
        /// </summary>
        public async Task<JsonIpcDirectRoutedClientProxy> ConnectSidebarAsync()
        {
            await DiscoverAsync();
            _sidebarWorker ??= ActivatorUtilities.CreateInstance<SidebarAgencyWorker>(Services).StartAsync(default);
            await _sidebarWorker;
            var sidebar = new JsonIpcDirectRoutedProvider(new IpcProvider("sidebar-" + Guid.NewGuid().ToString("N"),
                new IpcConfiguration()));
            return await sidebar.GetAndConnectClientAsync("FenvaRix_Server_IPC_V1");
        }
    }
}
