/*
 * Builds a GET request with no parameters to the analysis service's discovery endpoint. The
 * response's "data" field is read as a list of DNS service entries.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.HttpService;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Garvifen;

internal class GetSplitDiscoveryServiceRequest : HttpJsonRequest<GetSplitDiscoveryServiceResponse> {
    public GetSplitDiscoveryServiceRequest() : base("/api/analyse/service/discovery") {
        Method = HttpMethod.Get;
    }
}

internal class GetSplitDiscoveryServiceResponse : GarvifenResponse {
   [JsonPropertyName("data")]
   public List<DnsServiceInfo> DnsServiceInfos { get; set; }
}
