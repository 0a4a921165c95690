// Stand-in for Sytazo.Net.Http (the maker's HTTP library, not in this repo): the JSON reply together with
// the HTTP status, the raw text and any transport or parse error.
using System.Net;
using System.Text.Json.Serialization;

namespace Sytazo.Net.Http;

/// <summary>
/// Base of every reply. Derived classes declare the JSON fields; the members here are filled by
/// <see cref="WebService"/> and are not part of the JSON.
/// </summary>
public class RawDataHttpJsonResponse
{
    /// <summary>
    /// The HTTP status; 0 when no reply came.
    /// </summary>
    [JsonIgnore]
    public HttpStatusCode StatusCode { get; set; }

    [JsonIgnore]
    public bool IsSuccessStatusCode => (int)StatusCode is >= 200 and <= 299;

    /// <summary>
    /// The transport or parse error, if any.
    /// </summary>
    [JsonIgnore]
    public Exception? Error { get; set; }

    /// <summary>
    /// Whether the body reports success; true unless a derived class reads its own code.
    /// </summary>
    [JsonIgnore]
    public virtual bool IsSuccessBusiness => true;

    [JsonIgnore]
    public bool Success => IsSuccessStatusCode && Error is null && IsSuccessBusiness;
}

/// <summary>
/// A reply of a REST service, where the HTTP status tells success and the body carries a code and a message.
/// </summary>
public class RestfulJsonResponse : RawDataHttpJsonResponse
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
