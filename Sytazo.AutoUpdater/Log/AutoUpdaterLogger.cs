namespace Sytazo.AutoUpdater.Log;

/// <summary>
/// Passes the updater's messages to the logger the host program set; without one they are dropped.
/// </summary>
public static class AutoUpdaterLogger
{
    private static ILogger? _logger;

    public static void SetLogger(ILogger logger) => _logger = logger;

    public static void Info(string message) => _logger?.Info(message);

    public static void Error(string message, Exception? ex) => _logger?.Error(message, ex);
}
