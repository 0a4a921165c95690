namespace Sytazo.AutoUpdater.Log;

/// <summary>
/// The log output of the updater, set by the host program through <see cref="AutoUpdaterLogger.SetLogger"/>.
/// </summary>
public interface ILogger
{
    void Info(string message);

    void Warn(string message, Exception? ex);

    void Error(string message, Exception? ex);
}
