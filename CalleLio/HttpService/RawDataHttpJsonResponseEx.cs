/*
 * Adds a business error code and message to a JSON HTTP response. It counts as a business success
 * only when that code is zero and Error is null, and it can be converted into Response objects.
 */
using System.Net;
using Sytazo.Net.Http;

namespace CalleLio.HttpService;

public abstract class RawDataHttpJsonResponseEx : RawDataHttpJsonResponse
{
    public abstract int ErrorCode { get; set; }

    public override bool IsSuccessBusiness => ErrorCode == 0 && Error is null;

    public abstract string? Message { get; set; }

    public string GetErrorInfo()
    {
        return $"({(int)StatusCode}-{StatusCode}-{ErrorCode}) {Message} {Error}";
    }

    public virtual Response ToResponse()
    {
        // On an HTTP success the business ErrorCode replaces the HTTP status; for example, HTTP
        // 200 with ErrorCode 0 yields code 0. Otherwise the HTTP status is kept.
        var statusCode = IsSuccessStatusCode ? (HttpStatusCode)ErrorCode : StatusCode;
        return new Response(Success, (int)statusCode, Message ?? string.Empty, IsSuccessStatusCode);
    }

    public virtual Response<TData> ToResponse<TData>(TData data)
    {
        var statusCode = IsSuccessStatusCode ? (HttpStatusCode)ErrorCode : StatusCode;
        return new Response<TData>(Success, (int)statusCode, Message ?? string.Empty, IsSuccessStatusCode, data);
    }
}
