/*
 * JSON shapes for a streamable media device and its streams. The wire names are fixed by
 * JsonPropertyName, so renaming C# properties leaves the format unchanged.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Device;

/// <summary>
/// 一个可以拉流的媒体设备（摄像头或麦克风）及其流地址
/// </summary>
public class StreamMediaDeviceInfo
{
    /// <summary>
    /// Defaults to an empty string, so it stays non-null when the JSON omits it.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// "FRONT" 或 "BACK"
    /// </summary>
    [JsonPropertyName("location")]
    public string? Location { get; set; }

    /// <summary>
    /// Stays null when the JSON has no stream list.
    /// </summary>
    [JsonPropertyName("streamList")]
    public List<StreamMediaDeviceStreamInfo>? StreamList { get; set; }
}

/// <summary>
/// 媒体设备的一路流
/// </summary>
public class StreamMediaDeviceStreamInfo
{
    /// <summary>
    /// 是否是经媒体代理转发的流
    /// </summary>
    [JsonPropertyName("isForwarded")]
    public bool IsForwarded { get; set; }

    [JsonPropertyName("channelIndex")]
    public int ChannelIndex { get; set; }

    [JsonPropertyName("channelName")]
    public string? ChannelName { get; set; }

    [JsonPropertyName("streamProtocol")]
    public string? StreamProtocol { get; set; }

    [JsonPropertyName("streamAddress")]
    public string? StreamAddress { get; set; }
}
