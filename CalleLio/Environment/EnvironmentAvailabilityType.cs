using CalleLio.Ipc;

namespace CalleLio.Environment;

/// <summary>
/// Shared over IPC; the member order gives the underlying values, so reordering changes the wire
/// meaning.
/// </summary>
[IpcDataContract]
public enum EnvironmentAvailabilityType
{
    /// <summary>
    /// 满足使用条件
    /// </summary>
    Available,
    /// <summary>
    /// 部分可用
    /// </summary>
    PartialAvailable,
    /// <summary>
    /// 不满足使用条件
    /// </summary>
    Unavailable,
}
