using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Query.Handlers;

/// <summary>
/// Base for query module handlers: a handler is picked when the first path node is its module
/// name, and answers with a result that carries an error code, a message and the data.
/// </summary>
internal abstract class VelsatecAiWebSocketQueryHandler : IVelsatecAiWebSocketQueryHandler
{
    /// <summary>
    /// 模块名称
    /// </summary>
    public abstract string ModuleName { get; }

    /// <summary>
    /// 处理查询请求
    /// </summary>
    public abstract Task<VelsatecAiWebSocketQueryResultData> HandleAsync(string[] nodes, bool isSecure);

    /// <summary>
    /// 路径校验
    /// </summary>
    public bool IsMatchedHandler(string[] nodes)
    {
        return nodes.Length > 0 && nodes[0] == ModuleName;
    }

    /// <summary>
    /// 创建成功的查询结果数据
    /// </summary>
    protected static VelsatecAiWebSocketQueryResultData SuccessfulResultData(object? data)
    {
        return CreateResultData(VelsatecAiWebSocketErrorCodes.Success, data);
    }

    /// <summary>
    /// 创建查询结果数据
    /// </summary>
    public static VelsatecAiWebSocketQueryResultData CreateResultData(KeyValuePair<int, string> errorInfo, object? data = null)
    {
        return new VelsatecAiWebSocketQueryResultData
        {
            ErrorCode = errorInfo.Key,
            Message = errorInfo.Value,
            Data = data!
        };
    }
}
