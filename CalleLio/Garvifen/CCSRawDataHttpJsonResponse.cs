using System.Text.Json.Serialization;
using CalleLio.HttpService;

namespace CalleLio.Garvifen;

/// <summary>
/// The CCS agent's HTTP reply body: code (0 is success), message and data.
/// </summary>
public class CCSRawDataHttpJsonResponse<T> : RawDataHttpJsonResponseEx
{
    [JsonPropertyName("code")]
    public override int ErrorCode { get; set; }

    [JsonPropertyName("message")]
    public override string? Message { get; set; }

    [JsonPropertyName("data")]
    public T? Data { get; set; }

    /// <summary>
    /// Carries the reply's own data into a <see cref="CCSResponse{T}"/>.
    /// </summary>
    public CCSResponse<T> ToCCSResponse() => ToCCSResponse(Data);

    /// <summary>
    /// Carries the reply's success, code and message with the given data.
    /// </summary>
    public CCSResponse<TData> ToCCSResponse<TData>(TData? data) => new()
    {
        Success = Success,
        ErrorCode = ErrorCode,
        Message = Message,
        Data = data,
    };
}
