/*
 * Builds an IPC configuration whose logger provider creates an IpcLocalLogger for each requested
 * name, all sharing the given debug flag.
 */
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.Utils.Logging;

namespace CalleLio.Ipc;

public static class IpcConfigurationFactory
{
    public static IpcConfiguration CreateDefaultConfiguration(bool debugOutputEnabled = false)
    {
        return new IpcConfiguration
        {
            IpcLoggerProvider = name => new IpcLocalLogger(name, debugOutputEnabled),
        };
    }
}
