/*
 * Drives the logging, reporting and settings services directly, then reads back what reached disk
 * or a new service instance. The log tests locate this process's log folder under LogRoot by a
 * pattern ending in the process id and "[FenvaRixTest]", and Single() makes them fail unless
 * exactly one such folder exists. The settings test builds three ConfigurationService instances on
 * one temporary folder, so a value set through one must be read through a later one.
 */
using CalleLio.Configuration;
using CalleLio.Logging;
using static FenvaRix.Tests.TestSupport;

namespace FenvaRix.Tests;

/// <summary>
/// Logging, reporting and settings (issue 3), the log in the folder the test assembly joined CalleLio with
/// (<see cref="LogRoot"/>).
/// </summary>
public class BaseServicesTests
{
    [Fact]
    public void Log_WritesInfoAndErrorFilesWithEncryptedPayload()
    {
        // A fresh 32-character hex GUID makes the text unique to this run; only its first 8
        // characters go into the message, so finding the whole value in Info.txt would mean the
        // payload was written in clear.
        var secret = Guid.NewGuid().ToString("N");
        Log.Message($"message {secret[..8]}", new { Secret = secret });
        Log.Error($"error {secret[..8]}");

        var folder = Directory.GetDirectories(LogRoot, $"*,{System.Environment.ProcessId} [FenvaRixTest]").Single();
        var info = File.ReadAllText(Path.Combine(folder, "Info.txt"));
        var error = File.ReadAllText(Path.Combine(folder, "Error.txt"));
        // The payload object is expected to appear as "***@[JSON] " followed by its encoded form,
        // right after the message text.
        Assert.Contains($"message {secret[..8]} ***@[JSON] ", info);
        Assert.DoesNotContain(secret, info);
        Assert.Contains($"error {secret[..8]}", error);
        // An info message must not also be copied into Error.txt.
        Assert.DoesNotContain($"message {secret[..8]}", error);
    }

    [Fact]
    public void ConfigurationService_ReadsBackADebugSettingFromTheSameFile()
    {
        var context = CreateContext(Directory.CreateTempSubdirectory("fenvarix-config").FullName);
        // Nothing has been saved in the new folder yet, so the setting starts false.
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
        // Only the one line carrying both the "[QOS] flow " tag and this run's id is taken, so
        // lines from other tests in the same log do not interfere.
        var line = File.ReadLines(Path.Combine(folder, "Info.txt")).Single(l => l.Contains("[QOS] flow ") && l.Contains(id));
        Assert.Contains($"\"Event\":\"Test\",\"Message\":\"flow {id}\",\"Params\":\"", line);
    }
}
