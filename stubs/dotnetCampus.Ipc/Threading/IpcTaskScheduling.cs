// Stand-in for dotnetCampus.Ipc (not served by NuGet): how incoming messages are scheduled.
namespace dotnetCampus.Ipc.Threading;

public enum IpcTaskScheduling
{
    /// <summary>
    /// Every incoming message is handled on the thread pool as soon as it arrives.
    /// </summary>
    GlobalConcurrent,

    /// <summary>
    /// The incoming messages of one provider are handled one at a time, in the order they arrive.
    /// </summary>
    LocalOneByOne,
}
