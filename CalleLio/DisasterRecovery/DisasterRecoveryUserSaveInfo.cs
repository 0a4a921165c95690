using System.Text.Json.Serialization;

namespace CalleLio.DisasterRecovery;

/// <summary>
/// 容灾保存的用户信息
/// </summary>
public class DisasterRecoveryUserSaveInfo
{
    /// <summary>
    /// 用户 Id
    /// </summary>
    [JsonPropertyName("userId")]
    public string? UserId { get; set; }

    /// <summary>
    /// 用户 Token
    /// </summary>
    [JsonPropertyName("userToken")]
    public string? UserToken { get; set; }
}
