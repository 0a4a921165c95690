/*
 * Maps the service's code and errorMsg JSON fields onto the base error properties. The generic
 * subclass adds the data field, and its ToResponse passes that field on.
 */
using CalleLio.HttpService;
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen;

public class GarvifenResponse : RawDataHttpJsonResponseEx
{
    [JsonPropertyName("code")]
    public override int ErrorCode { get; set; }

    [JsonPropertyName("errorMsg")]
    public override string? Message { get; set; }
}

public class GarvifenResponse<TData> : GarvifenResponse
{
    [JsonPropertyName("data")]
    public TData? Data { get; set; }

    public override Response<TData> ToResponse() => this.ToResponse(Data);
}
