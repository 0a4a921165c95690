using System.Text.Json.Serialization;
using CalleLio.Device;
using CalleLio.ServiceDiscovery;

namespace CalleLio.DisasterRecovery;

/// <summary>
/// 容灾保存的课程设备数据
/// </summary>
public class DisasterRecoveryDeviceSaveInfo
{
    /// <summary>
    /// 网络摄像头
    /// </summary>
    [JsonPropertyName("webcams")]
    public IList<ServiceEndPoint>? Webcams { get; set; }

    /// <summary>
    /// 本地用于录制的摄像头信息
    /// </summary>
    [JsonPropertyName("localRecordingCameraInfos")]
    public Dictionary<string, StreamMediaDeviceInfo>? LocalRecordingCameraInfos { get; set; }

    /// <summary>
    /// 本地用于录制的麦克风信息
    /// </summary>
    [JsonPropertyName("localRecordingMicrophoneInfos")]
    public Dictionary<string, StreamMediaDeviceInfo>? LocalRecordingMicrophoneInfos { get; set; }
}
