/*
 * Handles "DF_OTA" module calls, exposing five operations of the IoT OTA agent: reading partition
 * versions, checking for an update, starting an update, polling its status and rebooting. Every
 * action receives its parameters through CallbackInvokeAsync, rejects insecure connections and
 * calls the agent under a per-action timeout. The agent's FlowExecutionResult is then returned
 * unchanged. StartUpdate and CheckUpdateStatus both require a resourceTag and reject a null one.
 * Timeouts and other exceptions are reported with the CCS error codes also used by the Activation
 * handler.
 */
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.IotAgent;
using CalleLio.Ipc;
using CalleLio.Logging;
using CalleLio.Utils;
using CalleLio.WebSocket.Models;
using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Call.Handlers;

internal class VelsatecAiWebSocketDfOtaModuleCallHandler : VelsatecAiWebSocketCallHandler
{
    /// <summary>
    /// Requests whose method starts with "DF_OTA" after "Call/" is removed are routed here.
    /// </summary>
    public override string ModuleName => "DF_OTA";

    /// <summary>
    /// The OTA agent that every action of this module calls.
    /// </summary>
    private readonly IIotOtaAgentService _otaAgentService;

    public VelsatecAiWebSocketDfOtaModuleCallHandler(IIotOtaAgentService agentService)
    {
        // This one agent service is used by all five actions.
        _otaAgentService = agentService;
    }

    public override async Task<VelsatecAiWebSocketCallResponseData> HandleAsync(VelsatecAiWebSocketCallParam callParam)
    {
        // Dispatches on the exact action name. Each branch awaits its own operation, and an
        // unknown name returns NoMatchedAction.
        return callParam.Action switch
        {
            "GetCurrentVersions" => await GetCurrentVersionsAsync(callParam),
            "CheckUpdate" => await CheckUpdateAsync(callParam),
            "StartUpdate" => await StartUpdateAsync(callParam),
            "CheckUpdateStatus" => await CheckUpdateStatusAsync(callParam),
            "Reboot" => await RebootAsync(callParam),
            _ => CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.NoMatchedAction),
        };
    }

    /// <summary>
    /// 获取固件包各分区版本信息
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> GetCurrentVersionsAsync(VelsatecAiWebSocketCallParam callParam)
    {
        // This action uses the base parameter type because it needs no fields. An empty
        // actionParams object "{}" still passes, since only a null value is rejected.
        return CallbackInvokeAsync<VelsatecAiWebSocketCallActionParamData>(callParam, async actionParams =>
        {
            // A secure connection is required even for this read-only query.
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }

            try
            {
                // Allowed 60 seconds, half the limit used by CheckUpdate.
                var result = await _otaAgentService.GetCurrentVersionsAsync()
                    .WaitAsync(TimeSpan.FromSeconds(60));
                // The agent's result is returned unchanged, including its own success flag and
                // error code.
                return CreateResultData(callParam, result);
            }
            catch (TimeoutException ex)
            {
                // A timeout reuses the CCS timeout code even though the call goes to the OTA
                // agent.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestTimeout).AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception from the agent becomes CallCCSFailedRequestException, with
                // its message attached.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException).AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 检查更新统一接口
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> CheckUpdateAsync(VelsatecAiWebSocketCallParam callParam)
    {
        return CallbackInvokeAsync<VelsatecAiWebSocketCallActionParamData>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }

            try
            {
                // Given 120 seconds, the longest fixed limit in this file.
                var result = await _otaAgentService.CheckUpdateAsync()
                    .WaitAsync(TimeSpan.FromSeconds(120));
                // The check result is returned as the agent produced it.
                return CreateResultData(callParam, result);
            }
            catch (TimeoutException ex)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestTimeout)
                    .AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException)
                    .AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 开始更新设备
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> StartUpdateAsync(VelsatecAiWebSocketCallParam callParam)
    {
        // Uses the resource tag parameter type, which adds resourceTag to the common appId.
        return CallbackInvokeAsync<VelsatecAiWebSocketResourceTagParamData>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }

            try
            {
                // The check sits inside the try, but it returns before any agent call. Only null
                // is rejected, so an empty tag still reaches the agent.
                if (actionParams.ResourceTag == null)
                {
                    return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallActionParameterError);
                }

                // Bounded by DateTimeHelper.MaxTimeOut instead of a fixed number of seconds.
                var result = await _otaAgentService.StartUpdateAsync(actionParams.ResourceTag)
                    .WaitAsync(DateTimeHelper.MaxTimeOut);
                return CreateResultData(callParam, result);
            }
            catch (TimeoutException ex)
            {
                // Timing out stops the wait, but the update the agent started is not cancelled by
                // WaitAsync.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestTimeout)
                    .AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException)
                    .AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 检查更新状态统一接口
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> CheckUpdateStatusAsync(VelsatecAiWebSocketCallParam callParam)
    {
        // Takes the same resourceTag parameter as StartUpdate, letting a client ask about the same
        // resource it started updating.
        return CallbackInvokeAsync<VelsatecAiWebSocketResourceTagParamData>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }

            try
            {
                // A missing tag returns a parameter error before any agent call is made.
                if (actionParams.ResourceTag == null)
                {
                    return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallActionParameterError);
                }

                // Also bounded by MaxTimeOut, the same limit as StartUpdate.
                var result = await _otaAgentService.CheckUpdateStatusAsync(actionParams.ResourceTag)
                    .WaitAsync(DateTimeHelper.MaxTimeOut);
                return CreateResultData(callParam, result);
            }
            catch (TimeoutException ex)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestTimeout)
                    .AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException)
                    .AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 立即重启设备接口
    /// </summary>
    /// <param name="callParam"></param>
    /// <returns></returns>
    private Task<VelsatecAiWebSocketCallResponseData> RebootAsync(VelsatecAiWebSocketCallParam callParam)
    {
        // Takes no fields beyond the base parameters, just like GetCurrentVersions.
        return CallbackInvokeAsync<VelsatecAiWebSocketCallActionParamData>(callParam, async actionParams =>
        {
            if (!callParam.IsSecure)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
            }

            try
            {
                // Bounded by HttpTimeOut, the same limit the Activation handler uses for its agent
                // calls.
                var result = await _otaAgentService.RebootAsync()
                    .WaitAsync(DateTimeHelper.HttpTimeOut);
                return CreateResultData(callParam, result);
            }
            catch (TimeoutException ex)
            {
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestTimeout)
                    .AttachMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Any reboot failure other than a timeout is reported here, with its message
                // attached.
                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException)
                    .AttachMessage(ex.Message);
            }
        });
    }

    /// <summary>
    /// 操作参数
    /// </summary>
    [IpcDataContract]
    public class VelsatecAiWebSocketResourceTagParamData : VelsatecAiWebSocketCallActionParamData
    {
        /// <summary>
        /// 资源标签
        /// </summary>
        [JsonPropertyName("resourceTag")]
        public string? ResourceTag { get; set; }
    }
}
