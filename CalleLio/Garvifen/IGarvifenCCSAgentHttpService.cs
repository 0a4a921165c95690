/*
 * HTTP-level contract for a CCS agent. Calls go to HostUri, which UpdateHost replaces, and return
 * raw CCSResponse values; the agent-level service instead names the agent on each call and wraps
 * the results in FlowExecutionResult.
 */
using System;
using System.Threading.Tasks;
using CalleLio.Garvifen.Models;

namespace CalleLio.Garvifen;

interface IGarvifenCCSAgentHttpService
{
    /// <summary>
    /// 服务域名
    /// </summary>
    Uri HostUri { get; }

    /// <summary>
    /// 更新服务域名
    /// </summary>
    void UpdateHost(Uri host);

    /// <inheritdoc cref="IGarvifenCCSAgentService.ActivateSoftwareServiceAsync"/>
    Task<CCSResponse<GarvifenCCSActivationInfo>> ActivateSoftwareServiceAsync(string serviceId, string activationCode);

    /// <inheritdoc cref="IGarvifenCCSAgentService.GetSoftwareServiceActivationStatusAsync"/>
    Task<CCSResponse<GarvifenCCSActivationInfo>> GetSoftwareServiceActivationStatusAsync(string serviceId);

    /// <summary>
    /// Version, update and reboot calls return object payloads, so this contract fixes no response
    /// shape for them.
    /// </summary>
    Task<CCSResponse<object>> GetCurrentVersionsAsync();

    Task<CCSResponse<object>> CheckUpdateAsync();

    Task<CCSResponse<object>> StartUpdateAsync(string resourceTag);

    Task<CCSResponse<object>> CheckUpdateStatusAsync(string resourceTag);

    Task<CCSResponse<object>> RebootAsync();
}
