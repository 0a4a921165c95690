/*
 * Pipe names that both ends of the single-instance channel must match exactly.
 */
namespace CalleLio.Ipc;

public static class IpcPipeNames
{
    public const string SingletonProcessMaster = "IPC_Pipe_SingletonProcess_Master_V1";

    public const string SingletonProcessTransfer = "IPC_Pipe_SingletonProcess_Transfer_V1";
}
