using System.Text.Json.Serialization;
using CalleLio.Ipc;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy.Models;

namespace CalleLio.Classroom.Models;

/// <summary>
/// Ai 课堂信息抽象
/// </summary>
[IpcDataContract]
public abstract class AiClassroomInfo
{
    /// <summary>
    /// 使用的服服务器 Token
    /// </summary>
    [JsonPropertyName("token")]
    public string? Token { get; set; }
    /// <summary>
    /// 使用的服务器 UserId
    /// </summary>
    [JsonPropertyName("userId")]
    public string? UserId { get; set; }

    /// <summary>
    /// AI 课堂的课堂ID
    /// </summary>
    [JsonPropertyName("classId")]
    public string? ClassId { get; set; }

    /// <summary>
    /// AI 课堂是否正在上课
    /// </summary>
    [JsonPropertyName("isRecording")]
    public bool IsRecording { get; set; }

    /// <summary>
    /// AI 课堂的最大课堂时间（分钟）
    /// </summary>
    [JsonPropertyName("maxDuration")]
    public int MaxDuration { get; set; }

    /// <summary>
    /// 开始时间（毫秒时间戳）
    /// </summary>
    [JsonPropertyName("startTime")]
    public long StartTime { get; set; }

    /// <summary>
    /// 使用的策略类型
    /// </summary>
    [JsonPropertyName("strategyType")]
    public AiStrategyType StrategyType { get; set; }
}
