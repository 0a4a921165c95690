namespace CalleLio.Communication;

/// <summary>
/// UDI通讯服务接口，用于与UDI服务进行HTTP通信
/// </summary>
public interface IUdiService
{
    /// <summary>
    /// 发送GET请求
    /// </summary>
    /// <param name="urlPath">请求路径</param>
    /// <param name="outputExceptionLog">是否输出异常日志</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>响应结果</returns>
    Task<UdiResponse> GetAsync(string urlPath, bool outputExceptionLog = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送POST请求
    /// </summary>
    /// <param name="urlPath">请求路径</param>
    /// <param name="jsonBody">请求体JSON</param>
    /// <param name="outputExceptionLog">是否输出异常日志</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>响应结果</returns>
    Task<UdiResponse> PostAsync(string urlPath, string jsonBody, bool outputExceptionLog = true, CancellationToken cancellationToken = default);
}
