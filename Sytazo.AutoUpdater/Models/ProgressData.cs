namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// 安装进度，由 <see cref="AutoUpdater.ProgressChanged"/> 发出
/// </summary>
public class ProgressData
{
    public short Progress { get; set; }

    public ProgressState State { get; set; }
}
