using System.Text.Json.Serialization;

namespace CalleLio.IotAgent;

/// <summary>
/// One OTA update the agent runs, keyed by its resource tag.
/// </summary>
public class IotOtaInfo
{
    /// <summary>
    /// Ota的资源标签
    /// </summary>
    [JsonPropertyName("tag")]
    public string? Tag { get; set; }

    /// <summary>
    /// 升级状态：0 完成，-1 失败，其他为进行中
    /// </summary>
    [JsonPropertyName("status")]
    public int Status { get; set; }

    /// <summary>
    /// 下载进度
    /// </summary>
    [JsonPropertyName("downloadProgress")]
    public double DownloadProgress { get; set; }
}
