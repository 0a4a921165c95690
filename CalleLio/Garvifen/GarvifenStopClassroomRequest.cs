using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;

namespace CalleLio.Garvifen;

/// <summary>
/// Ends recording for the lesson identified by recordUid, using PATCH like the start request on the
/// matching path.
/// </summary>
internal class GarvifenStopClassroomRequest : HttpJsonRequest<GarvifenStopClassroomResponse> {
    public GarvifenStopClassroomRequest(string recordUid) : base($"/api/analyse/course/{recordUid}/end") {
        Method = HttpMethod.Patch;
    }
}

/// <summary>
/// The stop result is carried in "data", as with every other Garvifen response here.
/// </summary>
internal class GarvifenStopClassroomResponse : GarvifenResponse
{
    [JsonPropertyName("data")]
    public GarvifenStopClassroomResult Data { get; set; }
}
