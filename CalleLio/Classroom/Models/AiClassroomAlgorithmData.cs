/*
 * Carries the speech and timing figures reported at the end of a class, serialized with camel-case
 * JSON names; the service fills it from the content of the strategy's stop result.
 */
using System.Text.Json.Serialization;
using CalleLio.Ipc;

namespace CalleLio.Classroom.Models;

[IpcDataContract]
public class AiClassroomAlgorithmData
{
    [JsonPropertyName("speechRate")]
    public long SpeechRate { get; set; }
    [JsonPropertyName("speechWordCount")]
    public long SpeechWordCount { get; set; }
    [JsonPropertyName("speechTotalTime")]
    public long SpeechTotalTime { get; set; }
    [JsonPropertyName("totalTime")]
    public long TotalTime { get; set; }
    [JsonPropertyName("landingShowUrl")]
    public string? LandingShowUrl { get; set; }
}
