using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
///     相机配置（创建课堂时随 cameraConfigs 上报）
/// </summary>
public class GarvifenCameraInfo
{
    /// <summary>
    ///     相机 ID（序列号）
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    ///     相机名称
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    ///     相机位置（FRONT / BACK）
    /// </summary>
    [JsonPropertyName("location")]
    public string? Location { get; set; }

    /// <summary>
    ///     是否有流
    /// </summary>
    [JsonPropertyName("hasStream")]
    public bool HasStream { get; set; }

    /// <summary>
    ///     相机流列表
    /// </summary>
    [JsonPropertyName("streamList")]
    public List<GarvifenCameraStreamInfo>? StreamList { get; set; }
}
