using System.Text.Json.Serialization;

namespace CalleLio.Device;

/// <summary>
/// 云端记录的、与一台 PC 关联的设备
/// </summary>
public class GarvifenPcBoundInfo
{
    /// <summary>
    /// 设备类型，7 为 DF16
    /// </summary>
    [JsonPropertyName("deviceType")]
    public int DeviceType { get; set; }

    [JsonPropertyName("deviceMsn")]
    public string? DeviceMsn { get; set; }
}

/// <summary>
/// 云端记录的一台 DF16 与 PC 的关联
/// </summary>
public class GarvifenDf16BoundInfo
{
    [JsonPropertyName("dfDeviceMsn")]
    public string? DfDeviceMsn { get; set; }

    [JsonPropertyName("pcDeviceId")]
    public string? PcDeviceId { get; set; }

    [JsonPropertyName("associated")]
    public bool Associated { get; set; }
}
