namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// 安装进度状态
/// </summary>
public enum ProgressState
{
    None = 0,
    Start = 1,
    Installing = 2,
    Completed = 3,
    Failed = 4,
}
