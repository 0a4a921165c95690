using System;
using System.Threading.Tasks;
using CalleLio.Garvifen;

namespace CalleLio.IotAgent;

/// <summary>
/// OTA control for the agent of the current device; progress is reported through UpdateOtaProgress.
/// </summary>
interface IIotOtaAgentService : IDisposable
{
    /// <summary>
    /// Ota更新进度变更事件
    /// </summary>
    event EventHandler<IotOtaAgentUpdateProgressEventArgs>? UpdateOtaProgress;

    /// <summary>
    /// 获取当前版本
    /// </summary>
    /// <returns></returns>
    Task<FlowExecutionResult<CCSResponse<object>>> GetCurrentVersionsAsync();

    /// <summary>
    /// 检查版本
    /// </summary>
    /// <returns></returns>
    Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateAsync();

    /// <summary>
    /// 开始更新
    /// </summary>
    /// <param name="resourceTag"></param>
    /// <returns></returns>
    Task<FlowExecutionResult<CCSResponse<object>>> StartUpdateAsync(string resourceTag);

    /// <summary>
    /// 检查更新状态
    /// </summary>
    /// <param name="resourceTag"></param>
    /// <returns></returns>
    Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateStatusAsync(string resourceTag);

    /// <summary>
    /// 重新启动
    /// </summary>
    /// <returns></returns>
    Task<FlowExecutionResult<CCSResponse<object>>> RebootAsync();
}
