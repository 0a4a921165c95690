using System.Text.Json;
using CalleLio;
using CalleLio.Configuration;
using CalleLio.Context;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Garvifen;
using CalleLio.IotAgent;
using CalleLio.Platforms;
using CalleLio.WebSocket.Models;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;

namespace FenvaRix.Tests;

/// <summary>
/// The edge box's CCS agent (issue 6), reached as the program reaches it: the DF16 bound through the cloud, its
/// services handed out by the Garvifen cloud stand-in (the custom test host of the settings), the edge box stand-in
/// behind them.
/// </summary>
public class EdgeAgentTests
{
    [Fact]
    public async Task OtaUpdate_ProgressIsPolledToItsEnd()
    {
        using var edge = new EdgeBox();
        var ota = edge.Services.GetRequiredService<IIotOtaAgentService>();
        var finished = new TaskCompletionSource<List<double>>(TaskCreationOptions.RunContinuationsAsynchronously);
        var progress = new List<double>();
        ota.UpdateOtaProgress += (_, e) =>
        {
            var status = (JsonElement)((CCSResponse<object>)e.Data).Data!;
            lock (progress)
            {
                progress.Add(status.GetProperty("downloadProgress").GetDouble());
                if (status.GetProperty("code").GetInt32() == 0) finished.TrySetResult([.. progress]);
            }
        };

        var started = await ota.StartUpdateAsync("iot-client_df16");

        Assert.True(started.Success, started.Message);
        Assert.Equal([50.0, 100.0], await finished.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal("1.1.0", edge.Box.GetVersion("iot-client_df16"));
    }

    [Fact]
    public async Task Activation_AgentErrorCodeComesBackAsAFailedFlow()
    {
        using var edge = new EdgeBox();
        var agent = (await edge.Services.GetRequiredService<IEnvironmentService>().GetAvailableServicesAsync()).GetCCSAgent()!;
        var ccs = edge.Services.GetRequiredService<IGarvifenCCSAgentService>();

        var result = await ccs.ActivateSoftwareServiceAsync(agent, "classroom-ai", "");

        Assert.False(result.Success);
        Assert.Equal(VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException.Key, result.ErrorCode);
        Assert.Equal(40001, result.Content.ErrorCode);
        Assert.EndsWith("(40001)", result.Message);
    }

    /// <summary>
    /// The stand-ins and the program's services set up as a run sets them: the settings point the device-report
    /// cloud at the cloud stand-in, the DF16 is bound through the cloud; returns once the agent is found.
    /// </summary>
    private sealed class EdgeBox : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("edgeagent").FullName;
        private readonly GarvifenCloudStandIn _cloud = new();

        public EdgeBox()
        {
            Box.Start();
            _cloud.AddEdgeBox(Box);
            var services = new ServiceCollection()
                .AddCalleLio(new CalleLioContext
                {
                    AppCode = "FenvaRixTest",
                    ProduceName = "FenvaRixTest",
                    ProduceDisplayName = "FenvaRixTest",
                    PathContext = new VelsatecAiPathContext
                    {
                        ConfigFilePath = Path.Combine(_root, "Configs.coin"),
                        LogFilePath = _root,
                        TempPath = _root
                    },
                    ReporterContext = new VelsatecAiReporterContext { EsSourceType = "linux" },
                    CommunicationContext = new VelsatecAiCommunicationContext { UdiToken = "token" }
                })
                .AddVelsatecAiPlatformDependentService();
            Services = services.BuildServiceProvider();
            var debug = Services.GetRequiredService<IConfigurationService>().Debug;
            debug.UseTestEnvironment = true;
            debug.IsUseCustomGarvifenDeviceTestHost = true;
            debug.CustomGarvifenDeviceTestHost = _cloud.Start().AbsoluteUri;
            debug.IsServerCertificateDisabled = true;
            Services.GetRequiredService<IDeviceService>().SetDFDeviceBindingInfo(Box.Msn, "pc-1", true, "test");
            var environment = Services.GetRequiredService<IEnvironmentService>();
            var deadline = DateTime.Now.AddSeconds(20);
            while (environment.GetAvailableServicesAsync().Result.GetCCSAgent() is null)
            {
                Assert.True(DateTime.Now < deadline, "the edge box's agent was not discovered");
                Thread.Sleep(100);
            }
        }

        public EdgeBoxStandIn Box { get; } = new();

        public ServiceProvider Services { get; }

        public void Dispose()
        {
            Services.Dispose();
            _cloud.Dispose();
            Box.Dispose();
            Directory.Delete(_root, true);
        }
    }
}
