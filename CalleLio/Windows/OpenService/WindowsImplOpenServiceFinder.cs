/*
 * Finds the local media capture service in the registry and reports whether it is running. The
 * host lookup runs on a worker thread and reads protocol and port through FindValue, which tries
 * machine-wide then per-user settings, the 64-bit view before the 32-bit one, and returns the
 * first usable result.
 */
using System.Net;
using System.Runtime.Versioning;
using Microsoft.Win32;
using CalleLio.Logging;
using CalleLio.Windows.InsightService;

namespace CalleLio.Windows.OpenService;

/// <summary>
/// 从注册表查找本机开放服务（媒体采集服务）：Software\Zeus\Rpc\MediaCaptureHTTP 下的 exe、protocol 和 port，
/// 依次查找本机 64 位、32 位视图和当前用户的 64 位、32 位视图，取第一个有效值
/// </summary>
[SupportedOSPlatform("windows")]
internal static class WindowsImplOpenServiceFinder
{
    private const string SettingPath = @"Software\Zeus\Rpc\MediaCaptureHTTP";

    /// <summary>
    /// 服务进程正在运行时为 true
    /// </summary>
    public static Task<bool> GetServiceEnabledAsync() => WindowsImplInsightServiceFinder.GetServiceEnabledAsync();

    /// <summary>
    /// 形如 http://127.0.0.1:端口，协议只接受 http 和 https；找不到时为 null
    /// </summary>
    public static Task<Uri?> GetServiceHostAsync()
    {
        return Task.Run(() => FindValue(key =>
        {
            // Lowercasing lets "HTTPS" pass; another scheme or a missing port makes this location
            // yield null, and the search moves on.
            var protocol = (key.GetValue("protocol") as string)?.ToLower();
            var port = key.GetValue("port");
            return protocol is "http" or "https" && port != null
                ? new Uri($"{protocol}://{IPAddress.Loopback}:{port}")
                : null;
        }));
    }

    private static T? FindValue<T>(Func<RegistryKey, T?> read) where T : class
    {
        foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                using var settingKey = baseKey.OpenSubKey(SettingPath);
                if (settingKey != null && read(settingKey) is { } value)
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                // A failure at one location is reported and the loop continues with the next one.
                EsReporter.ReportExceptionAsync(["ServiceFinder", "OpenService"], $"获取本地开放服务信息失败，过程中发生异常 {ex}");
            }
        }

        return null;
    }
}
