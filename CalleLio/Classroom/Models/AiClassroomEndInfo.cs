/*
 * Extends the shared classroom fields with end-of-class data; the service takes IsNewUser from the
 * strategy's account and AlgorithmData from the strategy's stop result.
 */
using System.Text.Json.Serialization;
using CalleLio.Ipc;

namespace CalleLio.Classroom.Models;

[IpcDataContract]
public sealed class AiClassroomEndInfo : AiClassroomInfo
{
    /// <summary>
    /// 当前课堂是否为学校第一节课
    /// </summary>
    [JsonPropertyName("isNewUser")]
    public bool IsNewUser { get; set; }

    /// <summary>
    /// 算法上报数据
    /// </summary>
    [JsonPropertyName("algorithmData")]
    public AiClassroomAlgorithmData? AlgorithmData { get; set; }
}
