namespace CalleLio.Garvifen;

/// <summary>
/// The reply of a CCS agent call as handed to callers: the agent's success flag, code, message and data.
/// </summary>
public class CCSResponse<T>
{
    /// <summary>
    /// 调用成功（网络成功且业务码为 0）
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// 代理返回的业务码
    /// </summary>
    public int ErrorCode { get; init; }

    /// <summary>
    /// 代理返回的信息
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// 代理返回的数据
    /// </summary>
    public T? Data { get; init; }
}
