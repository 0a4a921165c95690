// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// the answer of a service call.
namespace Sytazo.Net.WebServices.Account;

/// <summary>
/// Whether a call succeeded, and if not the service's error code and message.
/// </summary>
public class ServiceResult
{
    public bool Success { get; init; }

    public int Code { get; init; }

    public string Message { get; init; } = "";
}

/// <summary>
/// A <see cref="ServiceResult"/> with the data of a successful call.
/// </summary>
public class ServiceResult<T> : ServiceResult
{
    public T? Data { get; init; }
}
