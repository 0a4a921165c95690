/*
 * Handles the "Activation" module's WebSocket calls by routing an action name to one of two
 * operations: reading a software service's activation state, or activating it with a code. Both
 * operations receive their own parameter type from the base class's CallbackInvokeAsync. They then
 * check, in a fixed order, for a secure connection, an available CCS agent and the required
 * parameters before calling the agent service. The agent call is bounded by
 * DateTimeHelper.HttpTimeOut. Both operations reshape the agent result the same way, adding an
 * IsActive flag beside the raw data. A timeout and any other exception become two distinct error
 * codes, each with the exception message attached.
 */
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.Ipc;
using CalleLio.Utils;
using CalleLio.WebSocket.Models;
using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Call.Handlers;

internal class VelsatecAiWebSocketActivationModuleCallHandler : VelsatecAiWebSocketCallHandler
{
    /// <summary>
    /// The base class's IsMatchedHandler compares this against the method name after "Call/" is
    /// removed, so "Call/Activation" is routed here.
    /// </summary>
    public override string ModuleName => "Activation";

    /// <summary>
    /// Used on every request to look up the CCS agent, because this handler stores no agent info of
    /// its own.
    /// </summary>
    private readonly IEnvironmentService _environmentService;
    /// <summary>
    /// Performs the status query and the activation against the agent found through
    /// _environmentService.
    /// </summary>
    private readonly IGarvifenCCSAgentService _ccsAgentService;

    public VelsatecAiWebSocketActivationModuleCallHandler(IEnvironmentService environmentService, IGarvifenCCSAgentService ccsAgentService)
    {
        _environmentService = environmentService;
        _ccsAgentService = ccsAgentService;
    }

    /// <summary>
    /// Dispatches on the exact, case-sensitive action string. An unknown action returns
    /// NoMatchedAction without reading the payload at all.
    /// </summary>
    public override async Task<VelsatecAiWebSocketCallResponseData> HandleAsync(VelsatecAiWebSocketCallParam callParam)
    {
        return callParam.Action switch
        {
            "ActivateService" => await ActivateService(callParam),
            "GetServiceActivationStatus" => await GetServiceActivationStatus(callParam),
            _ => CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.NoMatchedAction),
        };
    }

    /// <summary>
    /// 获取服务激活状态
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> GetServiceActivationStatus(VelsatecAiWebSocketCallParam callParam)
    {
        // Deserialization runs first, so a call with no action parameters gets
        // CallActionParameterError even over an insecure connection. Only after that does the
        // secure check below apply.
        return CallbackInvokeAsync<VelsatecAiWebSocketGetServiceActivationStatusParams>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }
            // The agent lookup comes before the parameter check. On a machine with no agent, a
            // request lacking serviceId gets CallCCSFailedAgentNotFound, not a parameter error.
            var ccsAgentInfo = (await _environmentService.GetAvailableServicesAsync()).GetCCSAgent();
            if (ccsAgentInfo == null)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedAgentNotFound);
            }
            // Only null is rejected, so an empty serviceId string is still sent to the agent.
            if (actionParams.ServiceId == null)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedParameterError);
            }
            try
            {
                // WaitAsync throws TimeoutException when HttpTimeOut elapses. It stops waiting but
                // does not cancel the agent call itself.
                var statusResult = await _ccsAgentService.GetSoftwareServiceActivationStatusAsync(
                        ccsAgentInfo,
                        actionParams.ServiceId)
                    .WaitAsync(DateTimeHelper.HttpTimeOut);

                // The outer Success, ErrorCode and Message describe the agent call, while Content
                // carries the agent's own payload. IsActive is true only when Data exists and its
                // IsActive() returns true. For example, if Content is null, the client gets
                // IsActive false and Data, ErrorCode and Message all null.
                var jsonResult = new FlowExecutionResult<object>()
                {
                    Success = statusResult.Success,
                    ErrorCode = statusResult.ErrorCode,
                    Message = statusResult.Message,
                    Content = new
                    {
                        IsActive = statusResult.Content?.Data?.IsActive() is true,
                        statusResult.Content?.Data,
                        ErrorCode = statusResult.Content?.ErrorCode,
                        Message = statusResult.Content?.Message,
                    }
                };
                // The generic overload is used here, so the agent's FlowExecutionResult decides
                // the response status instead of a fixed error code.
                return CreateResultData(callParam, jsonResult);
            }
            catch (TimeoutException ex)
            {
                // The timeout catch is placed before the general catch, so a timeout is reported
                // as CallCCSFailedRequestTimeout rather than as a request exception.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes
                        .CallCCSFailedRequestTimeout)
                    .AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure from the lookup or the agent call ends here as
                // CallCCSFailedRequestException.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes
                        .CallCCSFailedRequestException)
                    .AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 激活服务
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> ActivateService(VelsatecAiWebSocketCallParam callParam)
    {
        // Follows the same check order as the status query, but it needs both serviceId and
        // activationCode.
        return CallbackInvokeAsync<VelsatecAiWebSocketActivateServiceParams>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }
            var ccsAgentInfo = (await _environmentService.GetAvailableServicesAsync()).GetCCSAgent();
            if (ccsAgentInfo == null)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedAgentNotFound);
            }
            // A missing serviceId and a missing activationCode give the same error, so the client
            // cannot tell which one was absent.
            if (actionParams.ServiceId == null || actionParams.ActivationCode == null)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedParameterError);
            }
            try
            {
                // The null check above already guarantees both values. The "!" operators only
                // silence nullability warnings.
                var statusResult = await _ccsAgentService.ActivateSoftwareServiceAsync(
                        ccsAgentInfo,
                        actionParams.ServiceId!,
                        actionParams.ActivationCode!)
                    .WaitAsync(DateTimeHelper.HttpTimeOut);

                // Uses the same shape as the status response, so a client can read both actions'
                // results with one parser. IsActive reflects whatever state the agent's result
                // carries.
                var jsonResult = new FlowExecutionResult<object>()
                {
                    Success = statusResult.Success,
                    ErrorCode = statusResult.ErrorCode,
                    Message = statusResult.Message,
                    Content = new
                    {
                        IsActive = statusResult.Content?.Data?.IsActive() is true,
                        statusResult.Content?.Data,
                        ErrorCode = statusResult.Content?.ErrorCode,
                        Message = statusResult.Content?.Message,
                    }
                };
                // The agent's Success and ErrorCode pass through unchanged, so a failed activation
                // is still returned as a normal response.
                return CreateResultData(callParam, jsonResult);
            }
            catch (TimeoutException ex)
            {
                // Same timeout mapping as the status query.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes
                        .CallCCSFailedRequestTimeout)
                    .AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Same exception mapping as the status query.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes
                        .CallCCSFailedRequestException)
                    .AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 操作参数
    /// </summary>
    [IpcDataContract]
    public class VelsatecAiWebSocketGetServiceActivationStatusParams : VelsatecAiWebSocketCallActionParamData
    {
        /// <summary>
        /// 服务ID
        /// </summary>
        [JsonPropertyName("serviceId")]
        public string? ServiceId { get; set; }
    }

    /// <summary>
    /// 操作参数
    /// </summary>
    [IpcDataContract]
    public class VelsatecAiWebSocketActivateServiceParams : VelsatecAiWebSocketCallActionParamData
    {
        /// <summary>
        /// 服务ID
        /// </summary>
        [JsonPropertyName("serviceId")]
        public string? ServiceId { get; set; }

        /// <summary>
        /// 激活码
        /// </summary>
        [JsonPropertyName("activationCode")]
        public string? ActivationCode { get; set; }
    }
}
