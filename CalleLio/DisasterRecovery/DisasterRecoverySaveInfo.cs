using System.Text.Json.Serialization;
using CalleLio.Ipc;
using CalleLio.ServiceDiscovery;

namespace CalleLio.DisasterRecovery;

/// <summary>
/// 课堂容灾保存信息
/// </summary>
[IpcDataContract]
public class DisasterRecoverySaveInfo
{
    /// <summary>
    /// 用户信息
    /// </summary>
    [JsonPropertyName("userInfo")]
    public DisasterRecoveryUserSaveInfo? UserInfo { get; set; }

    /// <summary>
    /// 课程数据
    /// </summary>
    [JsonPropertyName("classInfo")]
    public DisasterRecoveryClassSaveInfo? ClassInfo { get; set; }

    /// <summary>
    /// 课程设备数据
    /// </summary>
    [JsonPropertyName("deviceInfo")]
    public DisasterRecoveryDeviceSaveInfo? DeviceInfo { get; set; }

    /// <summary>
    /// 分析服务器
    /// </summary>
    [JsonPropertyName("garvifenServerInfo")]
    public ServiceEndPoint? GarvifenServerInfo { get; set; }

    /// <summary>
    /// 媒体代理服务器
    /// </summary>
    [JsonPropertyName("mediaProxyServerInfo")]
    public ServiceEndPoint? MediaProxyServerInfo { get; set; }
}
