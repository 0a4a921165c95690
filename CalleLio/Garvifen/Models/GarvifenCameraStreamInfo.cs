using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
///     相机流信息
/// </summary>
public class GarvifenCameraStreamInfo
{
    /// <summary>
    ///     是否包含音频
    /// </summary>
    [JsonPropertyName(@"hasAudio")]
    public bool HasAudio { get; set; }

    /// <summary>
    ///     协议
    /// </summary>
    [JsonPropertyName("streamProtocol")]
    public string? StreamProtocol { get; set; }

    /// <summary>
    ///     频道名称
    /// </summary>
    [JsonPropertyName("channelName")]
    public string? ChannelName { get; set; }

    /// <summary>
    ///     相机地址
    /// </summary>
    [JsonPropertyName("streamAddress")]
    public string? StreamAddress { get; set; }

    /// <summary>
    ///     通道下标
    /// </summary>
    [JsonPropertyName("channelIndex")]
    public int ChannelIndex { get; set; }

    /// <summary>
    ///     分辨率
    /// </summary>
    [JsonPropertyName("resolution")]
    public string? Resolution { get; set; }
}
