namespace CalleLio.HttpService;

/// <summary>
/// The outcome of a service call: business success, error code, message and whether the network was reached.
/// </summary>
public class Response
{
    public Response(bool success, int errorCode, string message, bool isNetworkOk)
    {
        Success = success;
        ErrorCode = errorCode;
        Message = message;
        IsNetworkOk = isNetworkOk;
    }

    public bool Success { get; }

    public int ErrorCode { get; }

    public string Message { get; }

    public bool IsNetworkOk { get; }
}

/// <summary>
/// A <see cref="Response"/> carrying the data of the call.
/// </summary>
public class Response<T> : Response
{
    public Response(bool success, int errorCode, string message, bool isNetworkOk, T? data)
        : base(success, errorCode, message, isNetworkOk)
    {
        Data = data;
    }

    public T? Data { get; }
}
