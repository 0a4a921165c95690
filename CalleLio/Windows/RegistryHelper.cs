/*
 * Reads software versions from the machine's uninstall entries and writes this program's WebSocket
 * ports to a per-user key. The three version getters share ReadUninstallVersion, which walks
 * uninstall subkeys in the 64-bit then the 32-bit view, filters by subkey name and display name,
 * and returns the first DisplayVersion that is a string.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;
using CalleLio.Logging;

namespace CalleLio.Windows;

/// <summary>
/// 注册表读写：本机软件的版本号，以及本程序 WebSocket 服务的端口记录
/// </summary>
[SupportedOSPlatform("windows")]
public static class RegistryHelper
{
    private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string ServerPath = @"Software\Velsatec\CalleLio\Server";

    /// <summary>
    /// 记录 WebSocket 服务的端口和进程，供本机其他程序查找；安全端口和普通端口分别记录
    /// </summary>
    public static void RecordWebSocketInfo(int port, bool isSecure, int processId, string processName)
    {
        using var key = Registry.CurrentUser.CreateSubKey(ServerPath);
        // Plain and secure ports go to separate values, while ProcessId and ProcessName are
        // overwritten by whichever call comes last.
        key.SetValue(isSecure ? "WebSocketSecurePort" : "WebSocketPort", port, RegistryValueKind.DWord);
        key.SetValue("ProcessId", processId, RegistryValueKind.DWord);
        key.SetValue("ProcessName", processName);
    }

    /// <summary>
    /// 卸载项 <paramref name="name"/> 的 DisplayVersion，先查 64 位视图再查 32 位视图；没有安装时为 null
    /// </summary>
    public static string? GetRegistryVersion(string name)
    {
        // Matches the subkey name exactly and accepts any display name.
        return ReadUninstallVersion(key => key == name, _ => true);
    }

    /// <summary>
    /// 网络服务的版本
    /// </summary>
    public static string? GetNetworkServiceVersion()
    {
        return ReadUninstallVersion(_ => true, displayName => displayName == "NetworkService");
    }

    /// <summary>
    /// Bonjour 的卸载项以 GUID 命名，所以按显示名查找
    /// </summary>
    public static string? GetBonjourVersion()
    {
        return ReadUninstallVersion(_ => true, displayName => displayName == "Bonjour");
    }

    private static string? ReadUninstallVersion(Func<string, bool> keyFilter, Func<string?, bool> displayNameFilter)
    {
        try
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var uninstallKey = baseKey.OpenSubKey(UninstallPath);
                // A missing uninstall key gives an empty sequence, so that view is skipped.
                foreach (var keyName in uninstallKey?.GetSubKeyNames().Where(keyFilter) ?? [])
                {
                    using var key = uninstallKey!.OpenSubKey(keyName);
                    if (displayNameFilter(key?.GetValue("DisplayName") as string)
                        && key?.GetValue("DisplayVersion") is string version)
                    {
                        return version;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // The try wraps both views, so an exception in the 64-bit pass ends the search with
            // null without trying the 32-bit view.
            Log.Error("[Version] 读取注册表中的软件版本失败", e);
        }

        return null;
    }
}
