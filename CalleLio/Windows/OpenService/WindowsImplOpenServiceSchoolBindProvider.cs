/*
 * Reads a device id and a JSON school record from the local machine's 32-bit registry view and
 * returns them together in an IotServiceInfo. The raw JSON and its parsed SchoolInfo are both
 * kept. Errors are reported rather than thrown.
 */
using System.Runtime.Versioning;
using System.Text.Json;

using Microsoft.Win32;

using CalleLio.Device;
using CalleLio.Logging;

namespace CalleLio.Windows.OpenService;

[SupportedOSPlatform("windows")]
internal class WindowsImplOpenServiceSchoolBindProvider
{
	public IotServiceInfo? GetIotServiceInfo()
	{
        try
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using RegistryKey? settingKey = baseKey.OpenSubKey(@"SOFTWARE\VelsatecServiceIot");

            // When the key is missing, an IotServiceInfo with null fields is still returned. Null
            // comes back only when an exception occurs.
            string? iotDeviceId = settingKey?.GetValue("iotDeviceId") as string;
            var schoolInfoStr = settingKey?.GetValue("schoolInfo") as string;
            return new IotServiceInfo()
            {
                DeviceId = iotDeviceId,
                SchoolInfoStr = schoolInfoStr,
                SchoolInfo = GetSchoolInfo(schoolInfoStr)
            };
        }
        catch (Exception ex)
        {
            EsReporter.ReportExceptionAsync(["Device", "IotService", "IotInfo"], $"获取设备管家信息失败. {ex}");
            return null;
        }
    }

    private SchoolInfo? GetSchoolInfo(string? schoolInfo)
    {
        if (string.IsNullOrWhiteSpace(schoolInfo))
        {
            return null;
        }

        try
        {
            // A malformed string is reported and gives a null SchoolInfo, while SchoolInfoStr
            // still holds the raw text.
            return JsonSerializer.Deserialize<SchoolInfo>(schoolInfo);
        }
        catch (Exception ex)
        {
            EsReporter.ReportExceptionAsync(["Device", "IotService", "SchoolInfo"], $"获取设备管家学校信息失败. {ex}");
            return null;
        }
    }
}
