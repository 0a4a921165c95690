/*
 * Finds a local service through registry settings and checks whether it is reachable. Both public
 * methods run on the thread pool and probe four registry locations in a fixed order (local machine
 * 64-bit view, local machine 32-bit, current user 64-bit, current user 32-bit), and the first one
 * that yields a value wins. GetServiceEnabledAsync reads an executable name and looks for a
 * running process with that name, while GetServiceHostAsync builds a loopback URI from a protocol
 * and a port. The static _hasReportException flag, shared across calls, makes a missing host get
 * reported once and its recovery once after that.
 */
using System.Diagnostics;
using System.Net;
using System.Runtime.Versioning;

using Microsoft.Win32;

using CalleLio.Logging;

namespace CalleLio.Windows.InsightService;

[SupportedOSPlatform("windows")]
internal static class WindowsImplInsightServiceFinder
{
    public static Task<bool> GetServiceEnabledAsync()
    {
        return Task.Run(() =>
        {
            // A blank or whitespace-only value counts as missing and moves the search to the next
            // location.
            var path = GetInsightServicePathFromRegistry(RegistryHive.LocalMachine, RegistryView.Registry64);
            if (string.IsNullOrWhiteSpace(path))
            {
                path = GetInsightServicePathFromRegistry(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = GetInsightServicePathFromRegistry(RegistryHive.CurrentUser, RegistryView.Registry64);
                    if (string.IsNullOrWhiteSpace(path))
                    {
                        path = GetInsightServicePathFromRegistry(RegistryHive.CurrentUser, RegistryView.Registry32);
                    }
                }
            }

            // GetProcessesByName expects a name without extension, e.g. "Capture.exe" or "Capture.EXE"
            // becomes "Capture".
            if (path?.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) == true)
            {
                path = path.Replace(".exe", string.Empty, StringComparison.OrdinalIgnoreCase);
            }

            // False when no location gave a name or no process with that name is running.
            return !string.IsNullOrWhiteSpace(path) && Process.GetProcessesByName(path).Any();
        });
    }

    public static Task<Uri?> GetServiceHostAsync()
    {
        return Task.Run(() =>
        {
            // Each lookup runs only when the one before returned null, so a valid earlier location
            // hides all later ones.
            var host = GetInsightServiceHostFromRegistry(RegistryHive.LocalMachine, RegistryView.Registry64)
                       ?? GetInsightServiceHostFromRegistry(RegistryHive.LocalMachine, RegistryView.Registry32)
                       ?? GetInsightServiceHostFromRegistry(RegistryHive.CurrentUser, RegistryView.Registry64)
                       ?? GetInsightServiceHostFromRegistry(RegistryHive.CurrentUser, RegistryView.Registry32);

            if (host == null)
            {
                // Only the first failure in a run of failed lookups is reported. The returned task
                // is not awaited, so the lookup never waits on reporting.
                if (!_hasReportException)
                {
                    EsReporter.ReportExceptionAsync(["ServiceFinder", "InsightService"], "未获取到有效的GarvifenEdgeWindows算力服务");
                    _hasReportException = true;
                }

                return null;
            }

            // Recovery is reported once and the flag is cleared, so a later failure is reported
            // again.
            if (_hasReportException)
            {
                EsReporter.ReportFlowInfoAsync("ServiceFinder", "[InsightService] 获取到有效的GarvifenEdgeWindows算力服务");
                _hasReportException = false; 
            }

            return host;
        });
    }
    
    /// <summary>
    /// True while the most recent reported lookup found no host.
    /// </summary>
    private static bool _hasReportException = false;

    internal static string? GetInsightServicePathFromRegistry(RegistryHive registryHive, RegistryView registryView)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView);
            // A missing key gives a null settingKey, and a value that is not a string gives null
            // through the cast, so neither case throws.
            using var settingKey = baseKey.OpenSubKey(@"Software\Zeus\Rpc\MediaCaptureHTTP");
            return settingKey?.GetValue("exe") as string;
        }
        catch (Exception ex)
        {
            // Errors are reported and turned into null, so the caller simply moves on to the next
            // location.
            EsReporter.ReportExceptionAsync(["ServiceFinder", "InsightService"], $"获取本地算力服务进程名称失败，过程中发生异常 {ex}");
            return null;
        }
    }

    internal static Uri? GetInsightServiceHostFromRegistry(RegistryHive registryHive, RegistryView registryView)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView);
            using var settingKey = baseKey.OpenSubKey(@"Software\Zeus\Rpc\GarvifenEdgeWindows");
            // The scheme is lower-cased, so "HTTPS" becomes "https" in the URI.
            var protocol = (settingKey?.GetValue("protocol") as string)?.ToLower();
            if (protocol == null)
            {
                return null;
            }

            if (!protocol.Equals("http", StringComparison.OrdinalIgnoreCase)
                && !protocol.Equals("https", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var port = settingKey?.GetValue("port");
            if (port == null)
            {
                return null;
            }

            return new Uri($"{protocol}://{IPAddress.Loopback}:{port}");
        }
        catch (Exception ex)
        {
            EsReporter.ReportExceptionAsync(["ServiceFinder", "InsightService"], $"获取本地算力服务通信协议失败，过程中发生异常 {ex}");
            return null;
        }
    }
}
