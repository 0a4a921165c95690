namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// 检查更新结果
/// </summary>
public class CheckUpdateResult
{
    public GeneralState State { get; set; }

    public string? Message { get; set; }

    public bool HasUpdate { get; set; }

    public string? NewVersion { get; set; }
}
