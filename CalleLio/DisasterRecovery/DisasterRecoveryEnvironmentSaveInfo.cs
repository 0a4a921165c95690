using System.Text.Json.Serialization;

namespace CalleLio.DisasterRecovery;

/// <summary>
/// 兼容旧版的边缘盒子环境信息
/// </summary>
public class DisasterRecoveryEnvironmentSaveInfo
{
    /// <summary>
    /// 边缘盒子地址（host:port）
    /// </summary>
    [JsonPropertyName("edgeBoxUrl")]
    public string? EdgeBoxUrl { get; set; }

    /// <summary>
    /// 摄像头服务
    /// </summary>
    [JsonPropertyName("cameraServiceInfos")]
    public List<DisasterRecoveryCameraServiceInfo> CameraServiceInfos { get; set; } = [];
}

/// <summary>
/// 兼容旧版的摄像头服务信息
/// </summary>
public class DisasterRecoveryCameraServiceInfo
{
    /// <summary>
    /// 名称
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// 流地址
    /// </summary>
    [JsonPropertyName("streamProtocol")]
    public string? StreamProtocol { get; set; }
}
