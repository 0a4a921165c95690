/*
 * Builds the PATCH request that starts recording for one classroom, which is chosen by the record
 * ID in the URL path.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;

namespace CalleLio.Garvifen;

internal class GarvifenStartClassroomRequest : HttpJsonRequest<GarvifenStartClassroomRecordingResponse> {
    public GarvifenStartClassroomRequest(string recordUid) : base($"/api/analyse/course/{recordUid}/start") {
        Method = HttpMethod.Patch;
    }
}

/// <summary>
/// The reply's "data" field is read into the start result, which holds the classroom service's UDP
/// port.
/// </summary>
internal class GarvifenStartClassroomRecordingResponse : GarvifenResponse
{
    /// <summary>
    /// 课堂服务 UDP 端口
    /// </summary>
    [JsonPropertyName("data")]
    public GarvifenStartClassroomResult Data { get; set; }
}
