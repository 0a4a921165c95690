using System.Text.Json.Serialization;

namespace CalleLio.Device;

/// <summary>
/// 设备管家提供的 IoT 设备 ID 和所绑定的学校信息
/// </summary>
public class IotServiceInfo
{
    [JsonPropertyName("deviceId")]
    public string? DeviceId { get; set; }

    /// <summary>
    /// 管家给出的学校信息原文（JSON），原样上报给分析服务
    /// </summary>
    [JsonPropertyName("schoolInfoStr")]
    public string? SchoolInfoStr { get; set; }

    /// <summary>
    /// 由 <see cref="SchoolInfoStr"/> 解析得到，为空表示未绑定学校
    /// </summary>
    [JsonPropertyName("schoolInfo")]
    public SchoolInfo? SchoolInfo { get; set; }
}

/// <summary>
/// 设备所绑定的学校
/// </summary>
public class SchoolInfo
{
    [JsonPropertyName("schoolCode")]
    public string? SchoolCode { get; set; }

    [JsonPropertyName("schoolName")]
    public string? SchoolName { get; set; }
}
