/*
 * Sends this process's command-line arguments as a one-way notification on the master's routed
 * path, so a running master can react to the new start. The local provider's pipe name includes
 * the process id, which keeps it distinct per process. Any failure to connect or notify is logged
 * and swallowed.
 */
using System;
using System.Threading.Tasks;
using dotnetCampus.Ipc.IpcRouteds.DirectRouteds;
using CalleLio.Logging;
using CalleLio.Utils;

namespace FenvaRix.Workers;

internal class SingletonProcessTransfer
{
    private readonly JsonIpcDirectRoutedProvider _jsonIpcDirectRoutedProvider =
        SingletonProcessMasterWorker.CreateJsonIpcDirectRoutedProvider(
            $"IPC_Pipe_SingletonProcess_Transfer_V1_{Environment.ProcessId}");

    /// <summary>
    /// 通知主进程应用程序已启动
    /// </summary>
    public async Task NotifyMasterWorkerAsync()
    {
        JsonIpcDirectRoutedClientProxy jsonIpcDirectRoutedClientProxy = default!;
        try
        {
            jsonIpcDirectRoutedClientProxy =
                await _jsonIpcDirectRoutedProvider.GetAndConnectClientAsync("IPC_Pipe_SingletonProcess_Master_V1");

            // WaitAsync bounds only the notify call; the connect step above has no timeout of its
            // own here.
            await jsonIpcDirectRoutedClientProxy
                .NotifyAsync(SingletonProcessMasterWorker.RoutedPath, Environment.GetCommandLineArgs())
                .WaitAsync(DateTimeHelper.IpcTimeOut);
        }
        catch (Exception e)
        {
            Log.Error("[SingletonProcess] 通知主进程失败", e);
        }
    }
}
