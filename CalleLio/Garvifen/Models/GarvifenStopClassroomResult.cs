/*
 * Reply data of the end call. The service subtracts ClassStartTime from ClassEndTime as
 * milliseconds to get total seconds, and copies the speech figures from AlgorithmData, using zero
 * when it is null.
 */
using CalleLio.Classroom.Models;
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

internal class GarvifenStopClassroomResult
{
    /// <summary>
    ///     开始时间
    /// </summary>
    [JsonPropertyName("classStartTime")]
    public long ClassStartTime { get; set; }

    /// <summary>
    ///     结束时间
    /// </summary>
    [JsonPropertyName("classEndTime")]
    public long ClassEndTime { get; set; }

    /// <summary>
    ///     课堂数据信息
    /// </summary>
    [JsonPropertyName("algorithmDataShow")]
    public AiClassroomAlgorithmData? AlgorithmData { get; set; }
}
