/*
 * Calls /iot/v1/info on the local open service and turns the reply into an IotServiceInfo that
 * holds the raw school JSON text and a parsed copy side by side. Failures are reported to ES
 * without being awaited. A school text that cannot be parsed loses only the parsed copy.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Platforms.Media;

namespace CalleLio.Linux.OpenService;

/// <summary>
/// 从 Linux 本机开放服务读取设备管家的 IoT 设备 ID 和学校信息，与 Windows 上从注册表读取的是同样两项
/// </summary>
internal class LinuxImplOpenServiceSchoolBindProvider(WebServiceConfiguration configuration)
    : LinuxImplOpenServiceHttpService(configuration)
{
    /// <summary>
    /// 请求失败时为 null；学校信息为空或无法解析时 SchoolInfo 为 null，设备 ID 仍然返回
    /// </summary>
    public async Task<IotServiceInfo?> GetIotServiceInfoAsync()
    {
        var response = await SendAsync(new GetIotInfoRequest());
        if (!response.Success)
        {
            EsReporter.ReportExceptionAsync(["Device", "IotService", "IotInfo"], $"获取设备管家信息失败. {response.GetErrorInfo()}", response.Error);
            return null;
        }

        // Data may be null on a successful reply, which gives an IotServiceInfo with all fields
        // null rather than a null result.
        var schoolInfoStr = response.Data?.SchoolInfo;
        return new IotServiceInfo
        {
            DeviceId = response.Data?.IotDeviceId,
            SchoolInfoStr = schoolInfoStr,
            SchoolInfo = GetSchoolInfo(schoolInfoStr),
        };
    }

    private static SchoolInfo? GetSchoolInfo(string? schoolInfo)
    {
        if (string.IsNullOrWhiteSpace(schoolInfo))
        {
            return null;
        }

        try
        {
            // Deserialize returns null for the JSON literal null, which also gives no school info.
            return JsonSerializer.Deserialize<SchoolInfo>(schoolInfo);
        }
        catch (Exception ex)
        {
            EsReporter.ReportExceptionAsync(["Device", "IotService", "SchoolInfo"], $"获取设备管家学校信息失败. {ex}");
            return null;
        }
    }

    private class GetIotInfoRequest() : HttpJsonRequest<GetIotInfoResponse>("/iot/v1/info");

    /// <summary>
    /// The reply shape comes from the media capture response base, with the device ID and school
    /// text nested under data.
    /// </summary>
    private class GetIotInfoResponse : MediaCaptureResponseBase
    {
        [JsonPropertyName("data")]
        public IotInfoData? Data { get; set; }
    }

    /// <summary>
    /// 与注册表中的两个值同名：学校信息是 JSON 文本
    /// </summary>
    private class IotInfoData
    {
        [JsonPropertyName("iotDeviceId")]
        public string? IotDeviceId { get; set; }

        [JsonPropertyName("schoolInfo")]
        public string? SchoolInfo { get; set; }
    }
}
