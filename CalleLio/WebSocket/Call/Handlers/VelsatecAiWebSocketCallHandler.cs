/*
 * Base class for module call handlers: a subclass supplies ModuleName and HandleAsync, and this
 * class provides method matching, payload extraction and response building. CallbackInvokeAsync
 * deserializes callParam.Data into a request whose Params.ActionParams has the module-specific
 * type. If that is missing, it answers CallActionParameterError; otherwise it passes the
 * parameters to the callback. Every CreateResultData overload copies Id and Method from the
 * request, which lets the caller pair each response with its call.
 */
using CalleLio.Logging;
using CalleLio.WebSocket.Models;
using System.Text.Json;

namespace CalleLio.WebSocket.Call.Handlers;

internal abstract class VelsatecAiWebSocketCallHandler : IVelsatecAiWebSocketCallHandler
{
    /// <summary>
    /// 模块名称
    /// </summary>
    public abstract string ModuleName { get; }

    /// <summary>
    /// 调用请求
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    public abstract Task<VelsatecAiWebSocketCallResponseData> HandleAsync(VelsatecAiWebSocketCallParam callParam);

    /// <summary>
    /// 方法校验
    /// </summary>
    /// <param name="method"></param>
    /// <returns></returns>
    public bool IsMatchedHandler(string method)
    {
        // Replace removes every "Call/" anywhere in the string, and StartsWith then checks only
        // the prefix. For example, "Call/DF_OTA" becomes "DF_OTA" and matches ModuleName "DF_OTA".
        return method.Replace("Call/", string.Empty).StartsWith(ModuleName);
    }

    /// <summary>
    /// 执行回调
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="callParam"></param>
    /// <param name="func"></param>
    /// <returns></returns>
    protected Task<VelsatecAiWebSocketCallResponseData> CallbackInvokeAsync<T>(
        VelsatecAiWebSocketCallParam callParam,
        Func<T, Task<VelsatecAiWebSocketCallResponseData>> func) where T : class
    {
        // The try covers deserialization and only the synchronous part of func. An exception
        // thrown after the callback's first await goes into the returned Task and is not caught
        // here.
        try
        {
            // Malformed JSON throws JsonException, which the catch below turns into
            // UnknownException.
            var requestData = JsonSerializer.Deserialize<VelsatecAiWebSocketCallRequestData<T>>(callParam.Data);
            var actionParams = requestData?.Params?.ActionParams;
            // A JSON null, or a missing params or actionParams field, all end here with the same
            // parameter error.
            if (actionParams == null)
            {
                return Task.FromResult(CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallActionParameterError));
            }
            return func.Invoke(actionParams);
        }
        catch (Exception ex)
        {
            // The module name is included in the log entry so the failing handler can be
            // identified.
            Log.Error($"[WebSocket] [{ModuleName}] 处理调用时出现未知异常", ex);
            // The returned response carries the exception message.
            return Task.FromResult(CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.UnknownException)
                .AttachMessage(ex.Message));
        }
    }

    /// <summary>
    /// 创建响应结果数据
    /// </summary>
    /// <param name="callParam"></param>
    /// <param name="errorInfo"></param>
    /// <returns></returns>
    public static VelsatecAiWebSocketCallResponseData CreateResultData(VelsatecAiWebSocketCallParam callParam, KeyValuePair<int, string> errorInfo)
    {
        // Passes null data, so an error-only response has no Data payload.
        return CreateResultData(callParam, errorInfo, null);
    }

    /// <summary>
    /// 创建响应结果数据
    /// </summary>
    /// <param name="callParam"></param>
    /// <param name="errorInfo"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public static VelsatecAiWebSocketCallResponseData CreateResultData(VelsatecAiWebSocketCallParam callParam, KeyValuePair<int, string> errorInfo, object? data)
    {
        // The result data is built from the error code and message pair plus the action name,
        // which echoes the action back to the client.
        return new VelsatecAiWebSocketCallResponseData
        {
            Id = callParam.Id,
            Method = callParam.Method,
            Result = new VelsatecAiWebSocketCallResultData(errorInfo, callParam.Action)
            {
                Data = data
            }
        };
    }

    /// <summary>
    /// 创建响应结果数据
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    /// <param name="callParam"></param>
    /// <param name="flowExecutionResult"></param>
    /// <returns></returns>
    public static VelsatecAiWebSocketCallResponseData CreateResultData<TData>(
        VelsatecAiWebSocketCallParam callParam,
        FlowExecutionResult<TData> flowExecutionResult)
    {
        // Here the flow result, rather than a fixed code, determines the result data.
        return new VelsatecAiWebSocketCallResponseData
        {
            Id = callParam.Id,
            Method = callParam.Method,
            Result = new VelsatecAiWebSocketCallResultData<TData>(flowExecutionResult, callParam.Action)
        };
    }
}
