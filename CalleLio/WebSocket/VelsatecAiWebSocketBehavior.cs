/*
 * Treats each message on a WebSocket connection as a JSON-RPC style request. The method field
 * selects a query, a subscribe or unsubscribe, or a Call, and each reply or error is sent back on
 * the same connection. Initialize must run before messages arrive, because it supplies the query
 * and call providers plus the secure-transport and debug-log flags; until then every message is
 * reported and dropped. Queries and calls are handed to the providers without blocking, while
 * subscriptions go to the shared subscription manager keyed by this behaviour instance.
 */
using CalleLio.Logging;
using System.Text.Json;
using System.Text;
using CalleLio.Utils;
using CalleLio.WebSocket.Call;
using CalleLio.WebSocket.Call.Handlers;
using CalleLio.WebSocket.Event;
using CalleLio.WebSocket.Models;
using WebSocketSharp;
using WebSocketSharp.Server;
using CalleLio.WebSocket.Query;

namespace CalleLio.WebSocket;

/// <summary>
/// AI 管理服务 WebSocket 行为
/// </summary>
internal class VelsatecAiWebSocketBehavior : WebSocketBehavior
{
    public VelsatecAiWebSocketBehavior() : base()
    {
        // The subscriptol name is a fixed password turned into Base64 and then URL-encoded behind
        // an "auth-" prefix, so it is the same string for every connection.
        base.Protocol = GetProtocol("PROTOCOL_PASSWORD_PLACEHOLDER");
    }
    
    private bool _isSecure;

    /// <summary>
    /// wss || ws
    /// </summary>
    protected string LogTag => _isSecure ? "SSL" : "非SSL";
    
    /// <summary>
    /// These canned replies use JSON-RPC 2.0 error codes and carry a null id, because they are sent
    /// without reading the request's id.
    /// </summary>
    public const string ParseError = """{"jsonrpc": "2.0", "error": {"code": -32700, "message": "Parse error语法解析错误"}, "id": null}""";
    
    public const string InvalidRequest = """{"jsonrpc": "2.0", "error": {"code": -32600, "message": "Invalid Request无效请求"}, "id": null}""";
    
    public const string MethodNotFound = """{"jsonrpc": "2.0", "error": {"code": -32601, "message": "Method not found找不到方法"}, "id": null}""";
    
    public const string InvalidParams = """{"jsonrpc": "2.0", "error": {"code": -32602, "message": "Invalid params无效的参数"}, "id": null}""";
    
    public const string ServerError = """{"jsonrpc": "2.0", "error": {"code": -32000, "message": "Server error服务端错误"}, "id": null}""";

    /// <summary>
    /// Set only by Initialize. OnMessage checks it, so the provider fields that are later
    /// dereferenced with ! have been assigned before use.
    /// </summary>
    private bool _hasInitialize;

    private VelsatecAiWebSocketCallProvider? _callProvider;

    private VelsatecAiWebSocketQueryProvider? _queryProvider;

    private bool _isWsDebugLogEnabled;

    /// <summary>
    /// 初始化 WebSocket 行为
    /// </summary>
    public void Initialize(VelsatecAiWebSocketCallProvider callProvider, VelsatecAiWebSocketQueryProvider queryProvider, bool isSecure, bool isWsDebugLogEnabled)
    {
        _isSecure = isSecure;
        _callProvider = callProvider;
        _queryProvider = queryProvider;
        _isWsDebugLogEnabled = isWsDebugLogEnabled;
        _hasInitialize = true;
        Logging.Log.Message($"[WebSocket] [{LogTag}] VelsatecAiWebSocketBehavior 初始化成功");
    }

    /// <summary>
    /// 生成客户端发送的协议
    /// </summary>
    private static string? GetProtocol(string password)
    {
        // Encoding.Default uses the platform's default encoding for the password bytes, while the
        // Base64 text is URL-encoded as UTF-8.
        var name = Convert.ToBase64String(Encoding.Default.GetBytes(password));
        return $"auth-{name.JavaUrlEncode(Encoding.UTF8)}";
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        // Reported before the initialisation check, so even dropped messages reach the flow log.
        // The body is always passed as data, and the text includes it only when debug logging is
        // on.
        EsReporter.ReportFlowInfoAsync("WebSocket", $"[{LogTag}] 接收到消息 {(_isWsDebugLogEnabled ? e.Data : string.Empty)}", e.Data);
        // Without Initialize there are no providers to answer with, so the message gets no reply
        // at all.
        if (!_hasInitialize)
        {
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 未初始化");
            return;
        }

        try
        {
            // A body that is not valid JSON makes the deserializer throw, which lands in the catch
            // and sends ServerError. ParseError is sent only when the JSON deserialises to null,
            // for example the literal null.
            var data = JsonSerializer.Deserialize<VelsatecAiWebSocketRequestData>(e.Data);
            if (data != null)
            {
                if (string.IsNullOrWhiteSpace(data.Method))
                {
                    EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 无法发送响应，数据格式错误，Method参数为空");
                    Send(InvalidRequest);
                    return;
                }

                // Query
                if (data.Method == "Query")
                {
                    // Query and Call run without being awaited, so replies can go out in a
                    // different order from the requests; their exceptions never reach the catch
                    // below, so OnReplyFailed answers them as it does.
                    _ = QueryAsync(e.Data).ContinueWith(OnReplyFailed, TaskContinuationOptions.OnlyOnFaulted);
                }
                // Subscribe
                else if (data.Method.StartsWith("Subscribe/"))
                {
                    // Subscribe runs synchronously, so any exception it throws reaches the catch
                    // below and produces ServerError.
                    Subscribe(e.Data, false);
                    
                }
                // Unsubscribe
                else if (data.Method.StartsWith("UnSubscribe/"))
                {
                    Subscribe(e.Data, true);
                }
                // Call
                else if (data.Method.StartsWith("Call/"))
                {
                    // The prefix only routes the message here. CallAsync then checks the parsed
                    // call's Method and Action before any provider runs.
                    _ = CallAsync(e.Data).ContinueWith(OnReplyFailed, TaskContinuationOptions.OnlyOnFaulted);
                }
                else
                {
                    // Prefix matching is case-sensitive, so for example subscribe/x or Publish/x
                    // ends here with MethodNotFound.
                    EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 无法发送响应，数据格式错误");
                    Send(MethodNotFound);
                }
            }
            else
            {
                EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 解析消息失败");
                Send(ParseError);
            }
        }
        catch (Exception ex)
        {
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 处理消息失败", ex);
            Send(ServerError);
        }
    }

    /// <summary>
    /// Runs only for faulted tasks. task.Exception is an AggregateException wrapping the original
    /// error, and the reply is the generic ServerError with no request id.
    /// </summary>
    private void OnReplyFailed(Task task)
    {
        EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 处理消息失败", task.Exception);
        Send(ServerError);
    }

    /// <param name="isUnsubscribe">退订事件标记</param>
    private void Subscribe(string data, bool isUnsubscribe)
    {
        // The message is parsed a second time from the raw text, since only the string is passed
        // in.
        var requestData = JsonSerializer.Deserialize<VelsatecAiWebSocketRequestData>(data);
        if (requestData == null)
        {
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 解析订阅/取消订阅事件的消息失败");
            Send(InvalidParams);
            return;
        }

        if (isUnsubscribe)
        {
            // The event name is the method with its prefix removed. For example, UnSubscribe/Alarm
            // removes this connection's Alarm subscription. Replace strips every occurrence of the
            // prefix, not just the leading one.
            VelsatecAiWebSocketEventSubscriptionManager.RemoveSubscription(this, requestData.Method.Replace("UnSubscribe/", string.Empty));
        }
        else
        {
            VelsatecAiWebSocketEventSubscriptionManager.AddSubscription(this, requestData.Method.Replace("Subscribe/", string.Empty));
        }

        // The reply echoes the request id and method with the success code, without checking
        // anything the manager returns or does.
        var responseData = new VelsatecAiWebSocketResponseData<VelsatecAiWebSocketResultBaseData>
        {
            Id = requestData.Id,
            Method = requestData.Method,
            Result = new VelsatecAiWebSocketResultBaseData { ErrorCode = VelsatecAiWebSocketErrorCodes.Success.Key, Message = VelsatecAiWebSocketErrorCodes.Success.Value }
        };
        var json = JsonSerializer.Serialize(responseData, JsonOptions.Default);
        EsReporter.ReportFlowInfoAsync("WebSocket", $"[{LogTag}] 发送消息 {responseData.Id} 的响应 {(_isWsDebugLogEnabled ? json : string.Empty)}", json);

        Send(json);
    }

    private async Task QueryAsync(string data)
    {
        // A null result gets InvalidParams. Any thrown exception faults the task, and
        // OnReplyFailed answers it.
        var requestData = JsonSerializer.Deserialize<VelsatecAiWebSocketQueryRequestData>(data);
        if (requestData == null)
        {
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 解析查询消息失败");
            Send(InvalidParams);
            return;
        }

        // The secure flag is passed along with the request. The id logged below comes from the
        // provider's response, not from the request.
        var responseData = await _queryProvider!.QueryAsync(requestData, _isSecure);
        var json = JsonSerializer.Serialize(responseData, JsonOptions.Default);
        EsReporter.ReportFlowInfoAsync("WebSocket", $"[{LogTag}] 发送消息 {responseData.Id} 的响应 {(_isWsDebugLogEnabled ? json : string.Empty)}", json);

        Send(json);
    }

    private async Task CallAsync(string data)
    {
        // Call parameters are read as object, leaving their concrete shape to the handler the
        // provider selects. The raw text is also kept in the call parameter.
        var requestData = JsonSerializer.Deserialize<VelsatecAiWebSocketCallRequestData<object>>(data);
        if (requestData == null)
        {
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 解析Call调用失败");
            Send(InvalidParams);
            return;
        }

        var callParam = new VelsatecAiWebSocketCallParam(requestData, data, _isSecure);

        // 现在限制了只有没有 Method 参数才无法正常方法，所以意味着在这之前都是格式正确的，那么先处理格式错误情况
        if (string.IsNullOrWhiteSpace(callParam.Method))
        {
            // These replies are built from the call parameter and a specific error code, instead
            // of the canned JSON-RPC error texts.
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 无法发送响应，数据格式错误，Method参数为空");
            var jsonNoMethod = JsonSerializer.Serialize(
                VelsatecAiWebSocketCallHandler.CreateResultData(callParam,
                    VelsatecAiWebSocketErrorCodes.MethodParameterEmpty), JsonOptions.Default);
            Send(jsonNoMethod);
            return;
        }

        // Action is checked only after Method, so a request missing both reports
        // MethodParameterEmpty.
        if (string.IsNullOrWhiteSpace(callParam.Action))
        {
            EsReporter.ReportExceptionAsync(["WebSocket", "WebSocketBehavior"], $"[{LogTag}] 无法发送响应，数据格式错误，Action参数为空");
            var jsonNoAction = JsonSerializer.Serialize(
                VelsatecAiWebSocketCallHandler.CreateResultData(callParam,
                    VelsatecAiWebSocketErrorCodes.ActionParameterEmpty), JsonOptions.Default);
            Send(jsonNoAction);
            return;
        }

        // Only requests with both Method and Action reach the provider. Here the log line uses the
        // request id, whereas the query path logs the response id.
        var responseData = await _callProvider!.CallAsync(callParam);
        var json = JsonSerializer.Serialize(responseData, JsonOptions.Default);
        EsReporter.ReportFlowInfoAsync("WebSocket", $"[{LogTag}] 发送消息 {requestData.Id} 的响应 {(_isWsDebugLogEnabled ? json : string.Empty)}", json);

        Send(json);
    }
}
