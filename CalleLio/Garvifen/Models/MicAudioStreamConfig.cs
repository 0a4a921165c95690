/*
 * Microphone audio stream settings sent inside the classroom configuration's
 * micAudioStreamConfigDto field. All three values are optional strings.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

public class MicAudioStreamConfig
{
    [JsonPropertyName(@"streamProtocol")]
    public string? StreamProtocol { get; set; }

    [JsonPropertyName(@"streamAddress")]
    public string? StreamAddress { get; set; }

    [JsonPropertyName(@"streamParam")]
    public string? StreamParam { get; set; }
}
