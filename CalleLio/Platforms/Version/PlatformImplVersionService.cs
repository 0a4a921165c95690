/*
 * Collects versions of the running application, related software and device firmware, and reports
 * them as one combined list to the environment-version report. The constructor reads the
 * application version from the entry assembly. InitializeVersionAsync fills the software list and
 * reports it. On adapted devices it also calls UpdateFirmwareVersion, which fills the firmware
 * lists and reports again with everything known at that point. Any list still null when a report
 * is built is left out.
 */
using System.Reflection;
using Sytazo;
using CalleLio.Communication;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Version;
using CalleLio.Windows;
using CalleLio.Windows.Version;

namespace CalleLio.Platforms.Version;

internal class PlatformImplVersionService : IPlatformImplVersionService
{
    private readonly IUdiService _udiService;
    private readonly IDeviceService _deviceService;

    public string AppVersion { get; }

    /// <summary>
    /// AppVersion is set here, before any software list is built, because it becomes the first
    /// entry of that list.
    /// </summary>
    public PlatformImplVersionService(IDeviceService deviceService, IUdiService udiService)
    {
        var appInfo = new AppInfo(Assembly.GetEntryAssembly());
        AppVersion = appInfo.Version!;
        _deviceService = deviceService;
        _udiService = udiService;
        Log.Message($"[服务初始化] [{nameof(PlatformImplVersionService)}] 版本服务已加载，当前软件版本：{AppVersion}");
    }

    public List<VersionInfo>? SoftwareInfo { get; private set; }

    public List<VersionInfo>? PcFirmwareInfoList { get; private set; }

    public List<VersionInfo>? Df15FirmwareInfoList { get; private set; }

    public async Task InitializeVersionAsync()
    {
        // SoftwareInfo must be set before the report is built, because GetQosVersionInfoList reads
        // the properties instead of taking arguments.
        SoftwareInfo = await GetSoftwareVersionInfoList();
        EsReporter.Es.ReportEnvironmentVersionAsync(new Sytazo.QOS.Live.Es.EsEnvironmentVersionData
        {
            VersionInfos = GetQosVersionInfoList(),
        });

        // Firmware versions are read only on adapted devices. On other devices both firmware lists
        // stay null and are left out of every report.
        if (_deviceService.IsAdaptedDevice)
        {
            UpdateFirmwareVersion();
        }
    }

    public async Task UpdateFirmwareVersion()
    {
        // The firmware reads run on a thread-pool thread. On non-Windows nothing is read and the
        // lists keep their values, but the report below is still sent.
        await Task.Run(async () =>
        {
            if (OperatingSystem.IsWindows())
            {
                Df15FirmwareInfoList = await FirmwareHelper.GetDf15Versions();
                PcFirmwareInfoList = await FirmwareHelper.GetPcModuleVersions(_udiService);
            }
        });

        await EsReporter.Es.ReportEnvironmentVersionAsync(new Sytazo.QOS.Live.Es.EsEnvironmentVersionData
        {
            VersionInfos = GetQosVersionInfoList(),
        });
    }

    private Task<List<VersionInfo>> GetSoftwareVersionInfoList()
    {
        return Task.Run(() =>
        {
            // The application version is always the first entry. On Windows five more entries
            // follow, so the list holds one entry elsewhere and six on Windows.
            List<VersionInfo> versionInfos =
            [
                new VersionInfo
                {
                    Name = "FenvaRix",
                    Version = AppVersion,
                },
            ];

            if (OperatingSystem.IsWindows())
            {
                versionInfos.Add(new VersionInfo
                {
                    Name = "NorvavanNote5",
                    Version = RegistryHelper.GetRegistryVersion("NorvavanNote5"),
                });

                versionInfos.Add(new VersionInfo
                {
                    Name = "ResidentSideBar",
                    Version = RegistryHelper.GetRegistryVersion("ResidentSideBar"),
                });

                versionInfos.Add(new VersionInfo
                {
                    Name = "VelsatecService",
                    Version = RegistryHelper.GetRegistryVersion("VelsatecService"),
                });

                versionInfos.Add(new VersionInfo
                {
                    Name = "NetworkService",
                    Version = RegistryHelper.GetNetworkServiceVersion(),
                });

                versionInfos.Add(new VersionInfo
                {
                    Name = "Bonjour",
                    Version = RegistryHelper.GetBonjourVersion(),
                });
            }

            return versionInfos;
        });
    }

    /// <summary>
    /// Joins the lists in a fixed order: software, then Df15 firmware, then PC firmware. A null
    /// list adds nothing, so the result is never null but may be empty.
    /// </summary>
    private List<Sytazo.QOS.Live.Es.VersionInfo> GetQosVersionInfoList()
    {
        var qosVersionInfos = new List<Sytazo.QOS.Live.Es.VersionInfo>();

        var versionInfos = ToQosVersionInfos(SoftwareInfo);
        if (versionInfos != null)
        {
            qosVersionInfos.AddRange(versionInfos);
        }

        var df15VersionInfos = ToQosVersionInfos(Df15FirmwareInfoList);
        if (df15VersionInfos != null)
        {
            qosVersionInfos.AddRange(df15VersionInfos);
        }

        var pcVersionInfos = ToQosVersionInfos(PcFirmwareInfoList);
        if (pcVersionInfos != null)
        {
            qosVersionInfos.AddRange(pcVersionInfos);
        }

        return qosVersionInfos;
    }

    private List<Sytazo.QOS.Live.Es.VersionInfo>? ToQosVersionInfos(IEnumerable<VersionInfo>? versionInfos)
    {
        // Null input gives null. Each null version becomes an empty string, so an entry with a
        // name and no version still reaches the report.
        return versionInfos?.Select(info => new Sytazo.QOS.Live.Es.VersionInfo { Name = info.Name, Version = info.Version ?? string.Empty }).ToList();
    }
}
