/*
 * Runs a named-pipe IPC server on a fixed master pipe name and reacts to notifications that carry
 * another process's command line. Each notification is logged, with repeats throttled, then
 * applied to the device service, and then turned into a window request. ExecuteAsync only
 * registers the handler and starts the server, then returns a completed task. The provider factory
 * and window method are static so the transfer client and other callers can reuse them.
 */
using System.Threading;
using System.Threading.Tasks;
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.IpcRouteds.DirectRouteds;
using dotnetCampus.Ipc.Pipes;
using FenvaRix.Avalonia;
using FenvaRix.Initial;
using FenvaRix.Services;
using Microsoft.Extensions.Hosting;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Utils;

namespace FenvaRix.Workers;

internal class SingletonProcessMasterWorker : BackgroundService
{
    private readonly IDeviceService _deviceService;
    /// <summary>
    /// 启动程序后的消息路径
    /// </summary>
    public const string RoutedPath = "FenvaRix.SingletonProcessServerWorker.AnotherProcessStarted";

    private readonly JsonIpcDirectRoutedProvider _jsonIpcDirectRoutedProvider =
        CreateJsonIpcDirectRoutedProvider("IPC_Pipe_SingletonProcess_Master_V1");

    public SingletonProcessMasterWorker(IDeviceService deviceService)
    {
        _deviceService = deviceService;
        Log.Message("[Worker初始化] [SingletonProcessMasterWorker] SingletonProcess后台服务已加载");
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Log.Message("[Worker] [SingletonProcessMasterWorker] 开始执行");

        // The handler is added before StartServer, so the route already exists when clients can
        // first connect.
        _jsonIpcDirectRoutedProvider.AddNotifyHandler<string[]>(RoutedPath, commandLines =>
        {
            RecordCommandLines(commandLines);

            _deviceService.UpdateDeviceInfoFromCommandLines(commandLines);
            ShowWindowForCommandLines(commandLines);
        });

        _jsonIpcDirectRoutedProvider.StartServer();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows the window a command line asks for, once the UI commands are set: the first instance
    /// calls this with its own command line, the handler above with a later instance's.
    /// </summary>
    internal static void ShowWindowForCommandLines(string[] commandLines)
    {
        if (CommandLineParser.TryGetArgument(commandLines, StartupManager.Toolkit))
        {
            // With ?. nothing happens if the UI command has not been assigned yet.
            UICommands.ShowToolkitWindow?.Execute(null);
        }
        else if (!CommandLineParser.TryGetArgument(commandLines, StartupManager.ServiceMode))
        {
            // This runs only when neither toolkit nor service mode is requested. The full command
            // line is passed to the command, while service mode shows no window.
            UICommands.UIActiveFormOtherProcess?.Execute(commandLines);
        }
    }

    internal static JsonIpcDirectRoutedProvider CreateJsonIpcDirectRoutedProvider(string pipeName)
    {
        var ipcProvider = new IpcProvider(pipeName, new IpcConfiguration());
        return new JsonIpcDirectRoutedProvider(ipcProvider);
    }

    /// <summary>
    /// Counts consecutive notifications whose joined command line matches the previous one. The
    /// count resets to 0 on any different line.
    /// </summary>
    private uint _sameCommandLinesCount;
    private string _lastCommandLines = string.Empty;

    private void RecordCommandLines(string[] commandLines)
    {
        // Arguments are joined with spaces, so ["a b"] and ["a","b"] compare as the same command
        // line.
        var linesString = string.Join(" ", commandLines);
        if (linesString == _lastCommandLines)
        {
            _sameCommandLinesCount++;

            // Example: a new line logs with count 0, and repeats 1 to 9 still log normally. Repeat
            // 10 logs the ignore message once, and repeats 11 and later log nothing.
            if (_sameCommandLinesCount >= 10)
            {
                if (_sameCommandLinesCount == 10)
                {
                    // 重复太多条了，不要再输出了
                    Log.Message("[SingletonProcess] 接收到其他启动的进程消息，但是重复次数过多，将进行忽略", commandLines);
                }
                return;
            }
        }
        else
        {
            _sameCommandLinesCount = 0;
            _lastCommandLines = linesString;
        }

        Log.Message("[SingletonProcess] 接收到其他启动的进程消息", commandLines);
    }
}
