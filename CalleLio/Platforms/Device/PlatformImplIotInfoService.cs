/*
 * Checks whether the machine reports one fixed board vendor and fetches IoT service info (device
 * id and school info) through a per-platform provider, keeping a five-minute in-memory cache. On
 * Windows the vendor comes from a BIOS registry value and the info from a lazily created Windows
 * provider. On Linux the vendor comes from a DMI sysfs file and the info from an HTTP provider
 * aimed at the local media capture service host, which is re-read on every uncached call and
 * applied when it changes. Only complete results are cached, and exceptions are reported and
 * turned into null.
 */
using Microsoft.Win32;
using CalleLio.Linux.OpenService;
using CalleLio.Logging;
using CalleLio.Platforms.ServiceManager;
using CalleLio.Windows.OpenService;
using CalleLio.HttpService;
using System;
using System.Threading.Tasks;

namespace CalleLio.Platforms.Device;

internal class PlatformImplIotInfoService : IPlatformImplIotInfoService
{
    /// <summary>
    /// Cached info older than this is fetched again; info stored at 10:00 is served until just
    /// before 10:05.
    /// </summary>
    private static readonly TimeSpan CacheTime = TimeSpan.FromMinutes(5);

    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Built on the first Linux fetch and then kept; a changed host is applied to this instance
    /// through UpdateHost rather than by rebuilding it.
    /// </summary>
    private LinuxImplOpenServiceSchoolBindProvider _linuxImplProvider;

    private WindowsImplOpenServiceSchoolBindProvider _windowsImplProvider;

    /// <summary>
    /// Set together with the timestamp below only after a complete fetch; the MinValue default
    /// makes the age check fail until then.
    /// </summary>
    private CalleLio.Device.IotServiceInfo _iotDeviceInfoCache;

    private DateTime _lastIotDeviceInfoUpdateTime = DateTime.MinValue;

    public PlatformImplIotInfoService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Returns false on systems other than Windows and Linux; on both platforms the vendor text is
    /// compared case-insensitively with one fixed string.
    /// </summary>
    public bool CheckIsVelsatecMachine()
    {
        if (OperatingSystem.IsWindows())
        {
            static string GetRegistryValue()
            {
                const string rootPath = "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System\\BIOS";
                const string valueName = "SystemManufacturer";
                // A missing key or a non-string value becomes an empty string, which never
                // matches, so the check returns false.
                return Registry.GetValue(rootPath, valueName, null) as string ?? string.Empty;
            }
            return GetRegistryValue().Equals("velsatec", StringComparison.OrdinalIgnoreCase);
        }
        if (OperatingSystem.IsLinux())
        {
            var info = new System.IO.FileInfo("/sys/devices/virtual/dmi/id/board_vendor");
            if (!info.Exists)
            {
                return false;
            }
            using (var reader = info.OpenText())
            {
                // Trimmed because the sysfs value ends with a line break that would otherwise
                // break the comparison.
                return reader.ReadToEnd().Trim().Equals("velsatec", StringComparison.OrdinalIgnoreCase);
            }
        }
        return false;
    }

    public async Task<string> GetIotDeviceIdAsync()
    {
        // Always allows the cache, so repeated calls within five minutes return the same id; null
        // when no info could be fetched.
        return (await GetIotServiceInfoAsync(true))?.DeviceId;
    }

    public async Task<CalleLio.Device.IotServiceInfo> GetIotServiceInfoAsync(bool canUseCache)
    {
        // All three conditions must hold; passing canUseCache as false forces a fetch that also
        // refreshes or clears the cache.
        if (canUseCache && _iotDeviceInfoCache != null && DateTime.Now - _lastIotDeviceInfoUpdateTime < CacheTime)
        {
            Log.Debug("[Device] [IotService] 使用缓存信息");
            return _iotDeviceInfoCache;
        }
        try
        {
            CalleLio.Device.IotServiceInfo result;
            if (OperatingSystem.IsWindows())
            {
                var provider = _windowsImplProvider ?? (_windowsImplProvider = new WindowsImplOpenServiceSchoolBindProvider());
                result = provider.GetIotServiceInfo();
            }
            else if (OperatingSystem.IsLinux())
            {
                // With no host for the local service, null is returned and the cache is left
                // untouched.
                var serverUri = await LocalServiceManager.GetMediaCaptureServiceHostAsync();
                if (serverUri == null)
                {
                    return null;
                }
                if (_linuxImplProvider == null)
                {
                    // The request configuration is built only from the first host seen; later host
                    // changes go through the comparison below.
                    var requestConfig = WebServiceConfigurationBuilder.Build(_serviceProvider, serverUri);
                    _linuxImplProvider = new LinuxImplOpenServiceSchoolBindProvider(requestConfig);
                }
                // Compares the absolute URI strings, so a change of scheme, host or port, such as
                // moving to another port, updates the provider.
                if (_linuxImplProvider.HostUri == null || serverUri.AbsoluteUri != _linuxImplProvider.HostUri.AbsoluteUri)
                {
                    Log.Message($"[Device] [IotService] Host地址发生变化，将更新服务地址 {serverUri}， 原有地址 {_linuxImplProvider.HostUri?.Host}:{_linuxImplProvider.HostUri?.Port}");
                    _linuxImplProvider.UpdateHost(serverUri);
                }
                result = await _linuxImplProvider.GetIotServiceInfoAsync();
            }
            else
            {
                return null;
            }
            // A partial result is still returned to the caller but is not cached, and it clears
            // any earlier cache so the next call fetches again.
            if (result != null && result.DeviceId != null && result.SchoolInfo != null)
            {
                _iotDeviceInfoCache = result;
                _lastIotDeviceInfoUpdateTime = DateTime.Now;
            }
            else
            {
                _iotDeviceInfoCache = null;
            }
            return result;
        }
        catch (Exception e)
        {
            // The report is started without awaiting it; the caller gets null and the cache keeps
            // its previous state.
            EsReporter.ReportExceptionAsync(["Device", "IotService", "IotInfo"], $"获取希沃管家信息失败. {e}");
            return null;
        }
    }
}
