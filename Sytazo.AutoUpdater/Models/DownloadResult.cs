namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// 下载结果
/// </summary>
public class DownloadResult
{
    public GeneralState State { get; set; }

    public string? Message { get; set; }

    public string? NewVersion { get; set; }

    public string? DownloadUrl { get; set; }

    public string? FileMd5 { get; set; }

    public string? LocalFilePath { get; set; }

    public long? FileSize { get; set; }
}
