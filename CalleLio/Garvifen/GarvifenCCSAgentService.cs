/*
 * Gives each agent operation a uniform result. Every public method passes a lambda to
 * CCSRequestFuncAsync, which gets an HTTP client for the agent, runs the call, and turns success,
 * remote failure or a thrown exception into a FlowExecutionResult with an error code and message.
 * One client is cached in a field and reused across calls. When an agent's service URI differs
 * from the cached host, that client is repointed rather than rebuilt, so calls for different
 * agents keep switching the shared client's host.
 */
namespace CalleLio.Garvifen;

using CalleLio.WebSocket.Models;
using Logging;
using Garvifen.Models;
using HttpService;
using Configuration;
using Sytazo.Net.Http;

internal class GarvifenCCSAgentService : IGarvifenCCSAgentService
{
    /// <summary>
    /// Created lazily on the first call, then reused; its host follows whichever agent was called
    /// most recently.
    /// </summary>
    private IGarvifenCCSAgentHttpService _httpService;
    private readonly IConfigurationService _configuration;

    public GarvifenCCSAgentService(IConfigurationService configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// 激活Agent软件服务
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<GarvifenCCSActivationInfo>>> ActivateSoftwareServiceAsync(CCSAgentInfo agent, string serviceId, string activationCode)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.ActivateSoftwareServiceAsync(serviceId, activationCode), "激活软件服务");
    }

    /// <summary>
    /// 获取Agent软件服务的激活状态
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<GarvifenCCSActivationInfo>>> GetSoftwareServiceActivationStatusAsync(CCSAgentInfo agent, string serviceId)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.GetSoftwareServiceActivationStatusAsync(serviceId), "获取服务激活状态");
    }

    /// <summary>
    /// 获取应用版本列表
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<object>>> GetCurrentVersionsAsync(CCSAgentInfo agent)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.GetCurrentVersionsAsync(), "查询算力盒子当前应用版本");
    }

    /// <summary>
    /// 检查应用更新
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateAsync(CCSAgentInfo agent)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.CheckUpdateAsync(), "检查算力盒子应用更新");
    }

    /// <summary>
    /// 开始更新
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<object>>> StartUpdateAsync(CCSAgentInfo agent, string resourceTag)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.StartUpdateAsync(resourceTag), "请求算力盒子开始资源升级");
    }

    /// <summary>
    /// 查询升级状态
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateStatusAsync(CCSAgentInfo agent, string resourceTag)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.CheckUpdateStatusAsync(resourceTag), "查询算力盒子升级进度");
    }

    /// <summary>
    /// 重启
    /// </summary>
    public async Task<FlowExecutionResult<CCSResponse<object>>> RebootAsync(CCSAgentInfo agent)
    {
        return await CCSRequestFuncAsync(agent, httpService => httpService.RebootAsync(), "重启算力盒子");
    }

    /// <summary>
    /// exceptionTag names the operation and is used only in the exception log line and message. The
    /// lambda receives the resolved client, so the public methods never touch client creation
    /// themselves.
    /// </summary>
    private async Task<FlowExecutionResult<CCSResponse<T>>> CCSRequestFuncAsync<T>(CCSAgentInfo agent, Func<IGarvifenCCSAgentHttpService, Task<CCSResponse<T>>> func, string? exceptionTag = null)
    {
        // Agent HTTP服务
        var httpService = GetAgentHttpServiceInstance(agent);
        if (httpService == null)
        {
            // Returned before any request is made, so Content stays unset.
            return new FlowExecutionResult<CCSResponse<T>>
            {
                Success = false,
                ErrorCode = VelsatecAiWebSocketErrorCodes.CallCCSFailedAgentNotFound.Key,
                Message = VelsatecAiWebSocketErrorCodes.CallCCSFailedAgentNotFound.Value,
            };
        }

        try
        {
            var response = await func(httpService);
            var successful = response.Success;
            // Content keeps the raw response even on failure. For example, a response with Success
            // false, Message "busy" and ErrorCode 5 gives the CallCCSFailedRequestException text
            // followed by " busy(5)".
            return new FlowExecutionResult<CCSResponse<T>>
            {
                Content = response,
                Success = successful,
                ErrorCode = successful ? 0 : VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException.Key,
                Message = successful ? "接口调用成功" : $"{VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException.Value} {response.Message}({response.ErrorCode})",
            };
        }
        catch (Exception e)
        {
            // Any exception thrown by func, or by the awaited task, is logged and turned into a
            // result, so callers get a result instead of an exception. The full exception text
            // goes into Message.
            Log.Error($"[CCS] {exceptionTag}时发生异常", e);
            return new FlowExecutionResult<CCSResponse<T>>
            {
                Success = false,
                ErrorCode = VelsatecAiWebSocketErrorCodes.UnknownException.Key,
                Message = $"{exceptionTag}时发生异常：{e}",
            };
        }
    }

    private IGarvifenCCSAgentHttpService GetAgentHttpServiceInstance(CCSAgentInfo agent)
    {
        var uri = agent.GetServiceUri();
        // A cached client whose HostUri is null is treated as absent: a new client is built and
        // replaces it.
        if (_httpService?.HostUri != null)
        {
            // 如果HostUri变了，则更新Host
            if (uri.AbsoluteUri != _httpService.HostUri.AbsoluteUri)
            {
                Log.Message($"[CCS] Host地址发生变化，将更新服务地址 {uri}， 原有地址 {_httpService.HostUri.Host}:{_httpService.HostUri.Port}");
                _httpService.UpdateHost(uri);
            }
            return _httpService;
        }

        // The certificate setting is read from configuration only here, when a new client is
        // built.
        var debugConfig = _configuration.Debug;
        var cfg = new WebServiceConfiguration
        {
            Host = uri,
            IsServerCertificateDisabled = debugConfig.IsServerCertificateDisabled,
        };

        _httpService = new GarvifenCCSAgentHttpService(cfg);
        return _httpService;
    }
}
