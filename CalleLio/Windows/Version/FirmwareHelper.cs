/*
 * Collects firmware version lists from two places: values under a fixed machine registry key, read
 * in the 32-bit view on a worker thread, and an HTTP GET to the device service whose JSON array
 * becomes name and version pairs.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;
using CalleLio.Communication;
using CalleLio.Logging;

namespace CalleLio.Windows.Version;

/// <summary>
/// 读取固件版本：DF15 的从注册表（由管家写入），PC 模块的从 UDI 服务
/// </summary>
[SupportedOSPlatform("windows")]
public static class FirmwareHelper
{
    /// <summary>
    /// 每个值是一项固件，值名为固件名称；没有记录时为 null
    /// </summary>
    public static Task<List<CalleLio.Version.VersionInfo>?> GetDf15Versions()
    {
        return Task.Run(() =>
        {
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using var key = baseKey.OpenSubKey(@"SOFTWARE\VelsatecServiceIot\Df15Firmware");
                // A missing key gives null rather than an empty list; a value that is not a string
                // keeps its name with a null version.
                return key?.GetValueNames()
                    .Select(name => new CalleLio.Version.VersionInfo { Name = name, Version = key.GetValue(name) as string })
                    .ToList();
            }
            catch (Exception e)
            {
                Log.Error("[Version] 读取DF15固件版本失败", e);
                return null;
            }
        });
    }

    /// <summary>
    /// UDI 返回 [{"name":..,"version":..}]；请求失败时为 null
    /// </summary>
    public static async Task<List<CalleLio.Version.VersionInfo>?> GetPcModuleVersions(IUdiService udiService)
    {
        var response = await udiService.GetAsync("/v1/device/firmware/versions");
        // A null entry or missing name gives an empty Name, and a missing version stays null.
        return response.Parse()?.AsArray()
            .Select(x => new CalleLio.Version.VersionInfo
            {
                Name = x?["name"]?.GetValue<string>() ?? string.Empty,
                Version = x?["version"]?.GetValue<string>(),
            })
            .ToList();
    }
}
