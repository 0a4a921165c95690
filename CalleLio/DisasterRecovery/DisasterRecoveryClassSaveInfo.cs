using System.Text.Json.Serialization;

namespace CalleLio.DisasterRecovery;

/// <summary>
/// 容灾保存的课程数据
/// </summary>
public class DisasterRecoveryClassSaveInfo
{
    /// <summary>
    /// 课堂 Id
    /// </summary>
    [JsonPropertyName("classId")]
    public string? ClassId { get; set; }

    /// <summary>
    /// 最大课堂时长（分钟）
    /// </summary>
    [JsonPropertyName("maxDuration")]
    public int MaxDuration { get; set; }

    /// <summary>
    /// 开始 UTC 时间（毫秒时间戳）
    /// </summary>
    [JsonPropertyName("startUtcTime")]
    public long StartUtcTime { get; set; }

    /// <summary>
    /// 开始本地时间（毫秒时间戳）
    /// </summary>
    [JsonPropertyName("startLocalTime")]
    public long StartLocalTime { get; set; }

    /// <summary>
    /// 业务代码
    /// </summary>
    [JsonPropertyName("bizCode")]
    public string? BizCode { get; set; }

    /// <summary>
    /// 兼容旧版的边缘盒子环境信息
    /// </summary>
    [JsonPropertyName("environmentInfo")]
    public DisasterRecoveryEnvironmentSaveInfo? EnvironmentInfo { get; set; }
}
