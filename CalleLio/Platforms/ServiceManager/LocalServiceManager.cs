/*
 * Finds local helper services for the current operating system and reports whether each is enabled
 * and where it is hosted. The insight service is looked up only on Windows, and the media capture
 * service on Windows or Linux. On any other platform each method returns false or null at once
 * through a completed task, without any lookup.
 */
using CalleLio.Linux.OpenService;
using CalleLio.Windows.InsightService;
using CalleLio.Windows.OpenService;

namespace CalleLio.Platforms.ServiceManager;

public static class LocalServiceManager
{
    /// <summary>
    ///     获取洞察服务启用状态
    /// </summary>
    public static Task<bool> GetInsightServiceEnabledAsync()
    {
        if (OperatingSystem.IsWindows())
        {
            return WindowsImplInsightServiceFinder.GetServiceEnabledAsync();
        }

        // Non-Windows platforms report the insight service as disabled without searching.
        return Task.FromResult(false);
    }

    /// <summary>
    ///     获取洞察服务主机
    /// </summary>
    public static Task<Uri?> GetInsightServiceHostAsync()
    {
        if (OperatingSystem.IsWindows())
        {
            return WindowsImplInsightServiceFinder.GetServiceHostAsync();
        }

        return Task.FromResult<Uri?>(null);
    }
    /// <summary>
    ///     获取媒体采集服务主机
    /// </summary>
    public static Task<Uri?> GetMediaCaptureServiceHostAsync()
    {
        if (OperatingSystem.IsWindows())
        {
            return WindowsImplOpenServiceFinder.GetServiceHostAsync();
        }

        // Linux has its own finder for the media capture service, so the media capture host can be
        // found on both supported platforms.
        if (OperatingSystem.IsLinux())
        {
            return LinuxImplOpenServiceFinder.GetServiceHostAsync();
        }

        // Other platforms get a completed task holding null, so callers can await it the same way
        // on every platform.
        return Task.FromResult<Uri?>(null);
    }

    public static Task<bool> GetMediaCaptureServiceEnabledAsync()
    {
        if (OperatingSystem.IsWindows())
        {
            return WindowsImplOpenServiceFinder.GetServiceEnabledAsync();
        }

        if (OperatingSystem.IsLinux())
        {
            return LinuxImplOpenServiceFinder.GetServiceEnabledAsync();
        }

        return Task.FromResult(false);
    }
}
