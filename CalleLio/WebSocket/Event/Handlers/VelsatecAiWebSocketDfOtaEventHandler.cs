using CalleLio.IotAgent;

namespace CalleLio.WebSocket.Event.Handlers;

/// <summary>
/// DfOta WebSocket 事件的事件处理程序
/// </summary>
internal class VelsatecAiWebSocketDfOtaEventHandler : VelsatecAiWebSocketEventHandler
{
    /// <summary>
    /// IOT OTA 服务
    /// </summary>
    private readonly IIotOtaAgentService _agentService;

    /// <summary>
    /// 模块名称
    /// </summary>
    public override string ModuleName { get; } = "DF_OTA";

    /// <summary>
    /// 实例化 DfOta WebSocket 事件的事件处理程序
    /// </summary>
    public VelsatecAiWebSocketDfOtaEventHandler(IIotOtaAgentService agentService)
    {
        _agentService = agentService;
    }

    /// <summary>
    /// 初始化 DfOta WebSocket 事件处理器
    /// </summary>
    public override void Initialize()
    {
        // Each subscription must be undone in Dispose, or the long-lived agent service keeps this
        // handler alive.
        _agentService.UpdateOtaProgress += AgentServiceOnUpdateOtaProgress;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public override void Dispose()
    {
        _agentService.UpdateOtaProgress -= AgentServiceOnUpdateOtaProgress;
    }

    private void AgentServiceOnUpdateOtaProgress(object? sender, IotOtaAgentUpdateProgressEventArgs e)
    {
        // Progress data is sent as it comes, under "DF_OTA/UpdateProgressModified".
        OnEventTriggered("UpdateProgressModified", e.Data);
    }
}
