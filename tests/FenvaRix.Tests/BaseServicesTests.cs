using System.Runtime.CompilerServices;
using CalleLio;
using CalleLio.Configuration;
using CalleLio.Context;
using CalleLio.Logging;
using Microsoft.Extensions.DependencyInjection;

// The tests share the UDI socket, the open-service record, the IPC pipe names and the static UI commands, so they
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvaRix.Tests;

/// <summary>
/// Logging, reporting and settings (issue 3). <see cref="Log.Initialize"/> takes effect once per process, so the
/// test assembly joins CalleLio once, before any test runs, with its log folder under <see cref="LogRoot"/>.
/// </summary>
public class BaseServicesTests
{
    private static readonly string LogRoot = Directory.CreateTempSubdirectory("fenvarix-log").FullName;

    [ModuleInitializer]
    internal static void JoinCalleLioOnce()
    {
        new ServiceCollection().AddCalleLio(CreateContext(LogRoot));
    }

    [Fact]
    public void Log_WritesInfoAndErrorFilesWithEncryptedPayload()
    {
        var secret = Guid.NewGuid().ToString("N");
        Log.Message($"message {secret[..8]}", new { Secret = secret });
        Log.Error($"error {secret[..8]}");

        var folder = Directory.GetDirectories(LogRoot, $"*,{System.Environment.ProcessId} [FenvaRixTest]").Single();
        var info = File.ReadAllText(Path.Combine(folder, "Info.txt"));
        var error = File.ReadAllText(Path.Combine(folder, "Error.txt"));
        Assert.Contains($"message {secret[..8]} ***@[JSON] ", info);
        Assert.DoesNotContain(secret, info);
        Assert.Contains($"error {secret[..8]}", error);
        Assert.DoesNotContain($"message {secret[..8]}", error);
    }

    [Fact]
    public void ConfigurationService_ReadsBackADebugSettingFromTheSameFile()
    {
        var context = CreateContext(Directory.CreateTempSubdirectory("fenvarix-config").FullName);
        Assert.False(new ConfigurationService(context).Debug.UseTestEnvironment);

        new ConfigurationService(context).Debug.UseTestEnvironment = true;

        Assert.True(new ConfigurationService(context).Debug.UseTestEnvironment);
    }

    [Fact]
    public async Task EsReporter_FlowReportIsRecordedInTheLog()
    {
        var id = Guid.NewGuid().ToString("N");
        await EsReporter.ReportFlowInfoAsync("Test", $"flow {id}", new { Value = 1 });

        var folder = Directory.GetDirectories(LogRoot, $"*,{System.Environment.ProcessId} [FenvaRixTest]").Single();
        var line = File.ReadLines(Path.Combine(folder, "Info.txt")).Single(l => l.Contains("[QOS] flow ") && l.Contains(id));
        Assert.Contains($"\"Event\":\"Test\",\"Message\":\"flow {id}\",\"Params\":\"", line);
    }

    private static CalleLioContext CreateContext(string root) => new()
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
}
