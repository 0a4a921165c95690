/*
 * Forwards log entries from the IPC library to the application's Logging.Log with an [Ipc] level
 * prefix, then always passes them on to the base logger.
 */
using dotnetCampus.Ipc.Utils.Logging;

namespace CalleLio.Ipc;

public sealed class IpcLocalLogger : IpcLogger
{
    public IpcLocalLogger(string name, bool debugOutputEnabled) : base(name)
    {
        // Without the flag, the base class's default minimum level is left in place.
        if (debugOutputEnabled)
        {
            MinLogLevel = LogLevel.Debug;
        }
    }

    protected override void Log<TState>(
        LogLevel logLevel,
        TState state,
        Exception exception,
        Func<TState, Exception, string> formatter)
    {
        // 格式化消息
        var message = formatter(state, exception);

        // Only Debug, Information and levels at or above Error are forwarded here; any other level
        // reaches the base call alone.
        switch (logLevel)
        {
            case LogLevel.Debug:
                Logging.Log.Message("[Ipc] [Debug] ", message);
                break;
            case LogLevel.Information:
                Logging.Log.Message("[Ipc] [Info] ", message);
                break;
            case >= LogLevel.Error:
                Logging.Log.Error("[Ipc] [Error] ", message);
                break;
        }

        base.Log(logLevel, state, exception, formatter);
    }
}
