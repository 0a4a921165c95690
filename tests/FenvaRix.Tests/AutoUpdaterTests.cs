using StandInServers;
using Sytazo.AutoUpdater.Models;
using AutoUpdaterRoot = Sytazo.AutoUpdater.AutoUpdater;

namespace FenvaRix.Tests;

/// <summary>
/// 006 <c>AutoUpdater</c> against the UDI daemon stand-in on the daemon's fixed socket.
/// </summary>
public class AutoUpdaterTests
{
    private const string AppName = "com.velsatec.fenvarix";

    [Fact]
    public async Task CheckDownloadInstall_ExchangeWithTheDaemon_ReturnTheUpdateAndReportProgress()
    {
        // The package file's path and content are what the download and install results must
        // report back.
        var package = Path.GetTempFileName();
        File.WriteAllText(package, "package");
        using var daemon = new UdiDaemonStandIn("IFP-TEST", "2.0.0", package);
        daemon.Start(UdiDaemonStandIn.DefaultSocketPath);
        using var updater = new AutoUpdaterRoot("token");
        var progress = new List<ProgressData>();
        updater.ProgressChanged += (_, p) => progress.Add(p);
        var timeout = TimeSpan.FromSeconds(5);

        var check = await updater.CheckHasUpdateAsync(AppName, "key", timeout);
        var download = await updater.DownloadAsync(AppName, "key", timeout);
        var install = await updater.InstallAsync(AppName, "key", timeout);

        Assert.True(check is { State: GeneralState.Success, HasUpdate: true, NewVersion: "2.0.0" });
        // "package" is seven ASCII characters, so File.WriteAllText writes 7 bytes, the size the
        // download must report.
        Assert.Equal((GeneralState.Success, package, 7L), (download.State, download.LocalFilePath, download.FileSize));
        Assert.Equal((GeneralState.Success, "2.0.0", package), (install.State, install.NewVersion, install.LocalFilePath));
        // Equal hashes show that install reports the same file the download did.
        Assert.Equal(download.FileMd5, install.FileMd5);
        // Only the last progress report is checked: it must be 100 and Completed, whatever came
        // before it.
        Assert.Equal((short)100, progress[^1].Progress);
        Assert.Equal(ProgressState.Completed, progress[^1].State);
        File.Delete(package);
    }

    [Fact]
    public async Task InstallAsync_DaemonNeverAnswers_ReturnsTimeout()
    {
        using var daemon = new UdiDaemonStandIn("IFP-TEST", "2.0.0") { Silent = true };
        daemon.Start(UdiDaemonStandIn.DefaultSocketPath);
        using var updater = new AutoUpdaterRoot("token");

        var result = await updater.InstallAsync(AppName, "key", TimeSpan.FromMilliseconds(500));

        Assert.Equal(GeneralState.Timeout, result.State);
    }

    [Fact]
    public async Task CheckDownloadInstall_AfterATimeout_AskTheDaemonAgain()
    {
        using var daemon = new UdiDaemonStandIn("IFP-TEST", "2.0.0") { Silent = true };
        daemon.Start(UdiDaemonStandIn.DefaultSocketPath);
        using var updater = new AutoUpdaterRoot("token");
        // 500 ms is the wait the silent daemon lets run out, while 5 s leaves room for real
        // answers.
        var missed = TimeSpan.FromMilliseconds(500);
        var timeout = TimeSpan.FromSeconds(5);

        GeneralState[] timedOut =
        [
            (await updater.CheckHasUpdateAsync(AppName, "key", missed)).State,
            (await updater.DownloadAsync(AppName, "key", missed)).State,
            (await updater.InstallAsync(AppName, "key", missed)).State
        ];
        // The updater is reused, so successes after this line show that a timed-out exchange does
        // not block later ones.
        daemon.Silent = false;
        GeneralState[] answered =
        [
            (await updater.CheckHasUpdateAsync(AppName, "key", timeout)).State,
            (await updater.DownloadAsync(AppName, "key", timeout)).State,
            (await updater.InstallAsync(AppName, "key", timeout)).State
        ];

        Assert.Equal([GeneralState.Timeout, GeneralState.Timeout, GeneralState.Timeout], timedOut);
        Assert.Equal([GeneralState.Success, GeneralState.Success, GeneralState.Success], answered);
    }
}
