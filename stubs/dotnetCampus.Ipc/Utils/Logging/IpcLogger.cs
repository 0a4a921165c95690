// Stand-in for dotnetCampus.Ipc (not served by NuGet): the logger of an IPC provider.
using System.Diagnostics;

namespace dotnetCampus.Ipc.Utils.Logging;

/// <summary>
/// Logs what an IPC provider does. Entries below <see cref="MinLogLevel"/> are dropped before
/// <see cref="Log{TState}"/> is called; the base implementation writes to the trace output.
/// </summary>
public class IpcLogger
{
    public IpcLogger(string name)
    {
        Name = name;
    }

    /// <summary>
    /// The pipe name of the provider that logs.
    /// </summary>
    public string Name { get; }

    public LogLevel MinLogLevel { get; set; } = LogLevel.Information;

    protected virtual void Log<TState>(
        LogLevel logLevel,
        TState state,
        Exception exception,
        Func<TState, Exception, string> formatter)
    {
        Trace.WriteLine($"[{Name}] [{logLevel}] {formatter(state, exception)}");
    }

    internal void Log(LogLevel logLevel, string message, Exception? exception = null)
    {
        if (logLevel >= MinLogLevel && logLevel != LogLevel.None)
        {
            Log(logLevel, message, exception!, (text, e) => e is null ? text : $"{text} {e}");
        }
    }
}

public enum LogLevel
{
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical,
    None,
}
