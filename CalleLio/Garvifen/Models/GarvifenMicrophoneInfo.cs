using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
///     麦克风配置（创建课堂时随 micDeviceConfigs 上报）
/// </summary>
public class GarvifenMicrophoneInfo
{
    /// <summary>
    ///     麦克风 ID
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    ///     麦克风全名
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    ///     设备名（名称中括号内的部分）
    /// </summary>
    [JsonPropertyName("deviceName")]
    public string? DeviceName { get; set; }

    /// <summary>
    ///     设备类型码：0 内置，-1 外接
    /// </summary>
    [JsonPropertyName("deviceTypeCode")]
    public int DeviceTypeCode { get; set; }
}
