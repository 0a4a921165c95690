/*
 * Writes info and error files through a MarkdownLogger in a per-process folder and raises LogEvent
 * for each call. Initialize creates the logger once. Before it runs, or if it returned early,
 * calls still raise the event but nothing reaches a file.
 */
using Microsoft.Extensions.Logging;
using CalleLio.Utils;
using Walterlv.Logging;
using Walterlv.Logging.Markdown;
using ILogger = Walterlv.Logging.ILogger;

namespace CalleLio.Logging;

public static class Log
{
    public static ILogger? Logger { get; private set; }

    public static event EventHandler<LogEventArgs>? LogEvent;

    public static void Initialize(string logFolder, string logSuffix)
    {
        // Only the first call that gets past these checks creates a logger; later calls and calls
        // with an empty folder do nothing.
        if (Logger != null)
            return;

        if (string.IsNullOrEmpty(logFolder))
            return;

        // Runs while Logger is still null, so any deletion errors it reports reach only LogEvent
        // subscribers.
        TryToClearLogFile(logFolder);
        var targetFolder = GetCurrentProcessLogFolder(logFolder, logSuffix);
        Logger = new MarkdownLogger(
            new FileInfo(Path.Combine(targetFolder, "Info.txt")),
            new FileInfo(Path.Combine(targetFolder, "Error.txt")),
            "\n");
    }

    /// <summary>
    /// Debug goes to LogEvent only and is never written to a file.
    /// </summary>
    public static void Debug(string message)
    {
        LogEvent?.Invoke(null, new LogEventArgs { Level = LogLevel.Debug, Message = message });
    }

    public static void Message(string message)
    {
        Logger?.Message(message);
        LogEvent?.Invoke(null, new LogEventArgs { Level = LogLevel.Information, Message = message });
    }

    public static void Message(string message, object needEncryptedData)
    {
        message = message.StitchLocalLog(needEncryptedData);
        Logger?.Message(message);
        LogEvent?.Invoke(null, new LogEventArgs { Level = LogLevel.Information, Message = message });
    }

    public static void Error(string message)
    {
        Logger?.Error(message);
        LogEvent?.Invoke(null, new LogEventArgs { Level = LogLevel.Error, Message = message });
    }

    public static void Error(string message, object needEncryptedData)
    {
        message = message.StitchLocalLog(needEncryptedData);
        Logger?.Error(message);
        LogEvent?.Invoke(null, new LogEventArgs { Level = LogLevel.Error, Message = message });
    }

    public static void Error(string message, Exception e)
    {
        Logger?.Error(message, e);
        // The event text joins the message and the exception message with no separator, while the
        // file logger receives the exception object.
        LogEvent?.Invoke(null, new LogEventArgs { Level = LogLevel.Error, Message = message + e.Message });
    }

    public static void TryToClearLogFile(string logFolder)
    {
        try
        {
            if (Directory.Exists(logFolder))
            {
                var nowTime = DateTime.Now;
                foreach (var folder in Directory.GetDirectories(logFolder))
                {
                    var dirInfo = new DirectoryInfo(folder);
                    // Age is judged by folder creation time: subfolders older than seven days are
                    // removed, and files directly inside logFolder are left alone.
                    if (nowTime - dirInfo.CreationTime > TimeSpan.FromDays(7))
                    {
                        try
                        {
                            FolderExtension.DeleteFolder(folder);
                        }
                        catch (Exception e)
                        {
                            Error("删除日志文件夹失败", e);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Error("删除日志文件夹失败", e);
        }
    }

    /// <summary>
    /// 获取进程的日志文件夹
    /// </summary>
    private static string GetCurrentProcessLogFolder(string folder, string logSuffix)
    {
        var currentDateTimeFolderSafe = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        var currentPid = System.Environment.ProcessId;
        var suffix = string.IsNullOrEmpty(logSuffix) ? "" : $" [{logSuffix}]";
        // Example: process id 1234 with suffix "Main" gives a folder named <yyyyMMdd_HHmmss>,1234
        // [Main]. An empty suffix drops the bracket part and its leading space.
        var folderName = $"{currentDateTimeFolderSafe},{currentPid}{suffix}";
        var targetFolder = Path.Combine(folder, folderName);
        // An IOException during creation is only logged, so the path is returned even if the
        // folder could not be made.
        FolderExtension.EnsureDirectoryExisting(targetFolder);
        return targetFolder;
    }
}

/// <summary>
/// Payload for LogEvent; every raise in Log passes null as the sender.
/// </summary>
public class LogEventArgs : EventArgs
{
    public required LogLevel Level { get; init; }

    public required string Message { get; init; }
}
