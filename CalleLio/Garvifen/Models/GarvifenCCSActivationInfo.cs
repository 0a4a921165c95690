using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
/// Activation record; only the status string decides whether it is active.
/// </summary>
public class GarvifenCCSActivationInfo
{
    /// <summary>
    ///     序列号
    /// </summary>
    [JsonPropertyName("msn")]
    public string? Msn { get; set; }

    /// <summary>
    ///     设备类型。
    /// </summary>
    [JsonPropertyName("deviceType")]
    public string? DeviceType { get; set; }

    /// <summary>
    ///     授权类型
    /// </summary>
    [JsonPropertyName("authType")]
    public string? AuthType { get; set; }

    /// <summary>
    ///     可激活设备的次数
    /// </summary>
    [JsonPropertyName("openNum")]
    public int OpenNum { get; set; }

    /// <summary>
    ///     激活时间
    /// </summary>
    [JsonPropertyName("activationTime")]
    public string? ActivationTime { get; set; }

    /// <summary>
    ///     授权失效时间
    /// </summary>
    [JsonPropertyName("failureTime")]
    public string? FailureTime { get; set; }

    /// <summary>
    ///     软件编码
    /// </summary>
    [JsonPropertyName("softwareCode")]
    public string? SoftwareCode { get; set; }

    /// <summary>
    ///     服务序列号
    /// </summary>
    [JsonPropertyName("serialCode")]
    public string? SerialCode { get; set; }

    /// <summary>
    ///     授权状态
    /// </summary>
    [JsonPropertyName("activationStatus")]
    public string? ActivationStatus { get; set; }

    /// <summary>
    /// Active only on an exact, case-sensitive match with "EFFICIENT"; a null or other status
    /// counts as inactive.
    /// </summary>
    public bool IsActive()
    {
        return ActivationStatus == "EFFICIENT";
    }
}

/// <summary>
/// Server time and version are plain strings in the formats shown and are not parsed here.
/// </summary>
public class GarvifenCCSActivationExtendInfo
{
    /// <summary>
    ///     ccs服务器时间(yyyy-MM-dd HH:mm:ss)
    /// </summary>
    [JsonPropertyName("systemDateTime")]
    public string? SystemDateTime { get; set; }

    /// <summary>
    ///     ccs服务器版本(x.x.x)
    /// </summary>
    [JsonPropertyName("ccsVersion")]
    public string? CCSVersion { get; set; }
}
