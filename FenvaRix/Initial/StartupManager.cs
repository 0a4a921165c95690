/*
 * Decides at startup whether this process is the first running instance and whether to run a
 * one-shot maintenance command instead of the normal app. IsFirstInstance claims a named mutex on
 * Windows, or elsewhere binds a Unix datagram socket to a fixed name. The claimed object lives in
 * a static field, so the claim lasts until DisposeMutex or DisposeSocket releases it.
 * CheckUpdateFix tests flags in a fixed order and runs only the first match. It returns true when
 * a command ran, so the caller can skip normal startup.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FenvaRix.Update;
using FenvaRix.Update.Helpers;
using CalleLio.Utils;

namespace FenvaRix.Initial;

public static class StartupManager
{
    /// <summary>
    /// Only one of these is set, depending on the OS. Each holds the single-instance claim and must
    /// stay referenced until it is disposed.
    /// </summary>
    private static Mutex? _mutex;
    private static Socket? _socket;
    
    /// <summary>
    /// CheckUpdateFix consults only Install, Ota, Uninstall and FixShortcut.
    /// </summary>
    public const string Ota = "--ota";
    public const string Install = "--install";
    public const string Uninstall = "--uninstall";
    public const string FixShortcut = "--fix-shortcut";
    public const string ServiceMode = "--service-mode";
    public const string ComputingModule = "--computing-module";
    public const string DeviceType = "--device-type";
    public const string HostRecording = "--host-recording";
    public const string Toolkit = "--toolkit";

    //释放强制启动套接字
    public static void DisposeSocket()
    {
        _socket?.Dispose();
    }
    
    //释放启动Mutex
    public static void DisposeMutex()
    {
        _mutex?.Dispose();
    }
    
    //检查是否为首个启动的实例
    public static bool IsFirstInstance()
    {
        if (OperatingSystem.IsWindows())
        {
            // Passing true requests initial ownership. When another process already created this
            // name, createdNew is false and the method reports not-first. The handle is still
            // stored in _mutex.
            _mutex = new Mutex(true, "FenvaRix_Startup_Mutex", out bool createdNew);
            return createdNew;
        }
        //非Windows系统下使用套接字功能
        UnixDomainSocketEndPoint socketEndPoint = new UnixDomainSocketEndPoint("\0FenvaRix_Startup_Mutex");
        _socket = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.IP);

        try
        {
            // Bind throws if another process already holds the name. The catch turns that into
            // false.
            _socket.Bind(socketEndPoint);
            return true;
        }
        catch
        {
            return false;
        }
    }


    //先执行参数命令--install，--ota，--uninstall，--fix-shortcut，
    // --ota会执行更新并启动服务模式，--fix-shortcut会更新桌面快捷方式(仅windows)
    public static bool CheckUpdateFix()
    {
        // The order matters: if both --install and --ota are given, only the install runs.
        if (CommandLineParser.TryGetArgument(Install, false))
        {
            UpdateManager updateManager = new(UpdateType.Install);
            updateManager.Execute();
            return true;
        }

        if (CommandLineParser.TryGetArgument(Ota, false))
        {
            UpdateManager updateManager = new(UpdateType.OTA);
            updateManager.Execute();
            // After an OTA update, the app's startup file is relaunched in the background with
            // --service-mode.
            AutoStartAfterInstall(updateManager.CustomContext);
            return true;
        }

        if (CommandLineParser.TryGetArgument(Uninstall, false))
        {
            UpdateManager updateManager = new(UpdateType.Uninstall);
            updateManager.Execute();
            return true;
        }

        // On non-Windows systems this flag is ignored and the method returns false.
        if (OperatingSystem.IsWindows() && CommandLineParser.TryGetArgument(FixShortcut, false))
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            string shortcutPath = System.IO.Path.Combine(desktop, "希沃课堂智能反馈系统.lnk");
            string appPath = AppDomain.CurrentDomain.BaseDirectory;
            string appFilePath = System.IO.Path.Combine(appPath, "FenvaRix.exe");

            ShortcutHelper.CreateShortcut(shortcutPath, appFilePath, string.Empty,
                "");
            return true;
        }
        
        return false;
    }


    private static void AutoStartAfterInstall(UpdateContext updateContext)
    {
        var path = updateContext.AppStartupFile;
        ShellExecutor.StartProcessWithNormalAccessRightsBackground(path, ServiceMode);
    }
}
