/*
 * A result that is passed over IPC. A missing message stays null, and a missing state or code
 * takes its default of zero.
 */
using System.Text.Json.Serialization;
using CalleLio.Ipc;

namespace CalleLio.Environment;

/// <summary>
/// 环境检测的结果：可用性、错误码（<see cref="ErrorCodes"/>）和说明
/// </summary>
[IpcDataContract]
public class EnvironmentAvailabilityInfo
{
    [JsonPropertyName("environmentalState")]
    public EnvironmentAvailabilityType EnvironmentalState { get; set; }

    [JsonPropertyName("errorCode")]
    public int ErrorCode { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
