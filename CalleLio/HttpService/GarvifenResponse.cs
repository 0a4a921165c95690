/*
 * Maps two JSON reply shapes, each with a numeric code and message, onto the base HTTP response
 * and judges business success from that code plus a null Error.
 */
using System.Text.Json.Serialization;
using Sytazo.Net.Http;

namespace CalleLio.HttpService;

public class GarvifenResponse : RawDataHttpJsonResponse
{
    [JsonPropertyName("code")]
    public int ErrorCode { get; set; }

    [JsonPropertyName("errorMsg")]
    public string? Message { get; set; }

    /// <summary>
    /// Any nonzero code fails, even with a null Error.
    /// </summary>
    public override bool IsSuccessBusiness => ErrorCode == 0 && Error == null;

    public string GetErrorInfo()
    {
        // Numeric status, status name, code, then message and Error; nulls print as empty.
        return $"({(int)StatusCode}-{StatusCode}-{ErrorCode}) {Message} {Error}";
    }
}
public class GarvifenResponse2 : RawDataHttpJsonResponse
{
    [JsonPropertyName("code")]
    public int ErrorCode { get; set; }

    /// <summary>
    /// Read from "message", not "errorMsg" as above.
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }

    /// <summary>
    /// Success here means code 200 with no Error; code 0, which GarvifenResponse treats as success,
    /// counts as failure.
    /// </summary>
    public override bool IsSuccessBusiness => ErrorCode == 200 && Error == null;

    public string GetErrorInfo()
    {
        return $"({(int)StatusCode}-{StatusCode}-{ErrorCode}) {Message} {Error}";
    }
}
