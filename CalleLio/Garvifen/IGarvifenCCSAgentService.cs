/*
 * Agent-level contract for CCS operations: activation and its status, version and update queries,
 * starting an update and rebooting. Each call names its target through CCSAgentInfo and returns a
 * FlowExecutionResult around the CCS response. Each method has a counterpart of the same name on
 * the host-bound HTTP interface.
 */
using System.Threading.Tasks;
using CalleLio.Garvifen.Models;

namespace CalleLio.Garvifen;

public interface IGarvifenCCSAgentService
{
    /// <summary>
    /// 3.2.1 CCS服务激活
    /// </summary>
    /// <param name="agent">CCS代理描述符</param>
    /// <param name="serviceId">服务ID</param>
    /// <param name="activationCode">激活码</param>
    /// <returns></returns>
    Task<FlowExecutionResult<CCSResponse<GarvifenCCSActivationInfo>>> ActivateSoftwareServiceAsync(CCSAgentInfo agent, string serviceId, string activationCode);

    /// <summary>
    /// 3.2.2 查询服务激活状态
    /// </summary>
    Task<FlowExecutionResult<CCSResponse<GarvifenCCSActivationInfo>>> GetSoftwareServiceActivationStatusAsync(CCSAgentInfo agent, string serviceId);

    Task<FlowExecutionResult<CCSResponse<object>>> GetCurrentVersionsAsync(CCSAgentInfo agent);

    Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateAsync(CCSAgentInfo agent);

    /// <summary>
    /// Takes a resource tag, as CheckUpdateStatusAsync does.
    /// </summary>
    Task<FlowExecutionResult<CCSResponse<object>>> StartUpdateAsync(CCSAgentInfo agent, string resourceTag);

    Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateStatusAsync(CCSAgentInfo agent, string resourceTag);

    Task<FlowExecutionResult<CCSResponse<object>>> RebootAsync(CCSAgentInfo agent);
}
