/*
 * Builds a GET request that asks the analysis service about one recorded classroom's health, with
 * the record ID set into the URL path.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;

namespace CalleLio.Garvifen;

internal class GarvifenCheckClassroomHealthRequest : HttpJsonRequest<GarvifenCheckClassroomHealthResponse> {
    public GarvifenCheckClassroomHealthRequest(string recordUid) : base($"/api/analyse/course/{recordUid}/healthCheck") {
        Method = HttpMethod.Get;
    }
}

internal class GarvifenCheckClassroomHealthResponse : GarvifenResponse
{
    /// <summary>
    /// The health details are read from the "data" field of the shared response envelope.
    /// </summary>
    [JsonPropertyName("data")]
    public GarvifenClassroomHealthInfo Data { get; set; }
}
