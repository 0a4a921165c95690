/*
 * Stream settings named through DataContract attributes. The protocol defaults to rtsp, and the
 * stream counts as enabled unless set otherwise.
 */
using System.Runtime.Serialization;

namespace CalleLio.Garvifen.Models;

[DataContract]
public class DesktopStreamConfigDto
{
    [DataMember(Name = @"streamAddress")]
    public string? StreamAddress { get; set; }

    [DataMember(Name = @"streamProtocol")]
    public string StreamProtocol { get; set; } = "rtsp";

    [DataMember(Name = @"enable")]
    public bool IsEnabled { get; set; } = true;
}
