using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
/// 课堂健康度：the analysis server's health check data, also built locally by the strategies' device checks.
/// </summary>
public class GarvifenClassroomHealthInfo
{
    /// <summary>
    ///     是否健康
    /// </summary>
    [JsonPropertyName("health")]
    public bool Health { get; set; }

    /// <summary>
    ///     错误码（见 <see cref="ErrorCodes"/>）
    /// </summary>
    [JsonPropertyName("errorCode")]
    public int ErrorCode { get; set; }

    /// <summary>
    ///     提示信息
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;
}
