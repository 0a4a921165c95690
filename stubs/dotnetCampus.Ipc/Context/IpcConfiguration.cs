// Stand-in for dotnetCampus.Ipc (not served by NuGet): the settings of one IPC provider.
using dotnetCampus.Ipc.Threading;
using dotnetCampus.Ipc.Utils.Logging;

namespace dotnetCampus.Ipc.Context;

/// <summary>
/// Settings of an <see cref="Pipes.IpcProvider"/>.
/// </summary>
public record IpcConfiguration
{
    /// <summary>
    /// Builds the logger of a provider from the provider's pipe name; without it a plain
    /// <see cref="IpcLogger"/> is used.
    /// </summary>
    public Func<string, IpcLogger>? IpcLoggerProvider { get; init; }

    /// <summary>
    /// How incoming requests and notifications are handed to their handlers.
    /// </summary>
    public IpcTaskScheduling IpcTaskScheduling { get; init; } = IpcTaskScheduling.GlobalConcurrent;
}
