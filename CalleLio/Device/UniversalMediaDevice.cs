/*
 * Serialized as id, name and type. A missing id or name stays null, and a missing type takes the
 * enum's default.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Device;

/// <summary>
/// 本机的一个媒体设备（摄像头或麦克风）
/// </summary>
public class UniversalMediaDevice
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("type")]
    public UniversalMediaDeviceType Type { get; set; }
}
