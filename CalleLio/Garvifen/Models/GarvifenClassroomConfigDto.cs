/*
 * Classroom device configuration sent as classroomConfigDto in the create request. It groups
 * machine settings, camera and microphone lists, and the microphone audio stream.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

/// <summary>
/// Every part is nullable, so a partial configuration can be sent.
/// </summary>
internal class GarvifenClassroomConfigDto
{
    /// <summary>
    ///     机器配置
    /// </summary>
    [JsonPropertyName("velsatecMachineConfigDto")]
    public GarvifenMachineConfigDto? MachineConfigDto { get; set; }

    /// <summary>
    ///     相机配置
    /// </summary>
    [JsonPropertyName("cameraConfigs")]
    public List<GarvifenCameraInfo>? CameraInfos { get; set; }

    /// <summary>
    ///     麦克风配置
    /// </summary>
    [JsonPropertyName("micDeviceConfigs")]
    public List<GarvifenMicrophoneInfo>? MicrophoneInfos { get; set; }

    /// <summary>
    ///     麦克风音频流
    /// </summary>
    [JsonPropertyName("micAudioStreamConfigDto")]
    public MicAudioStreamConfig? MicAudioStreamConfig { get; set; }
}
