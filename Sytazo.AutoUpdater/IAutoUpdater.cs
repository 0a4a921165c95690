using Sytazo.AutoUpdater.Models;

namespace Sytazo.AutoUpdater;

/// <summary>
/// Checks, downloads and installs an app's update through the UDI daemon.
/// </summary>
public interface IAutoUpdater : IDisposable
{
    event EventHandler<ProgressData>? ProgressChanged;

    Task<CheckUpdateResult> CheckHasUpdateAsync(string appName, string appKey, TimeSpan? timeout = null);

    Task<DownloadResult> DownloadAsync(string appName, string appKey, TimeSpan? timeout = null);

    Task<InstallResult> InstallAsync(string appName, string appKey, TimeSpan? timeout = null);
}
