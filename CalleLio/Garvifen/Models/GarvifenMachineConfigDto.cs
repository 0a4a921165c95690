using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
///     机器配置（创建课堂时随 velsatecMachineConfigDto 上报）
/// </summary>
internal class GarvifenMachineConfigDto
{
    /// <summary>
    ///     MAC 地址
    /// </summary>
    [JsonPropertyName("macAddress")]
    public string? MacAddress { get; set; }

    /// <summary>
    ///     IoT 设备 ID
    /// </summary>
    [JsonPropertyName("deviceId")]
    public string? DeviceId { get; set; }

    /// <summary>
    ///     学校信息
    /// </summary>
    [JsonPropertyName("schoolInfo")]
    public string? SchoolInfo { get; set; }

    /// <summary>
    ///     机型
    /// </summary>
    [JsonPropertyName("machineTypeDto")]
    public MachineTypeDto? MachineType { get; set; }

    /// <summary>
    ///     桌面流配置
    /// </summary>
    [JsonPropertyName("desktopStreamConfigDto")]
    public DesktopStreamConfigDto? DesktopStreamConfigDto { get; set; }
}
