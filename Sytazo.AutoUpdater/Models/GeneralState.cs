namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// How an update call ended.
/// </summary>
public enum GeneralState
{
    Success,
    Failed,
    Timeout,
}
