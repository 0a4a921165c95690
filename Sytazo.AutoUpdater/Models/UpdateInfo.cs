namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// The update the UDI daemon reports in its canupdate, download and install events.
/// </summary>
public class UpdateInfo
{
    public string? NewVersion { get; set; }

    public string? DownloadUrl { get; set; }

    public string? FileMd5 { get; set; }

    public string? LocalFilePath { get; set; }

    public long? FileSize { get; set; }
}
