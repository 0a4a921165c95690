/*
 * Turns environment availability changes into two WebSocket events under the Dnssd module. Every
 * change publishes the full DNS service list as ServicesChanged. CCSAgentChanged follows only when
 * the CCS endpoint differs from the last one remembered.
 */
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.ServiceDiscovery;

namespace CalleLio.WebSocket.Event.Handlers;

/// <summary>
/// Dnssd WebSocket 事件的事件处理程序
/// </summary>
internal class VelsatecAiWebSocketDnssdEventHandler : VelsatecAiWebSocketEventHandler
{
    private readonly IEnvironmentService _environmentService;

    /// <summary>
    /// Last CCS endpoint that was reported. It starts null and changes only when a change is
    /// published, so it is the baseline for the next comparison.
    /// </summary>
    private ServiceEndPoint? _latestCCSServiceEndPoint;

    /// <summary>
    /// 实例化 Dnssd WebSocket 事件的事件处理程序
    /// </summary>
    public VelsatecAiWebSocketDnssdEventHandler(IEnvironmentService environmentService)
    {
        _environmentService = environmentService;
    }

    /// <summary>
    /// 模块名称
    /// </summary>
    public override string ModuleName => "Dnssd";

    /// <summary>
    /// 初始化 Dnssd WebSocket 事件处理器
    /// </summary>
    public override void Initialize()
    {
        _environmentService.AvailabilityItemsChanged += OnAvailabilityItemsChanged;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public override void Dispose()
    {
        _environmentService.AvailabilityItemsChanged -= OnAvailabilityItemsChanged;
    }

    private void OnAvailabilityItemsChanged(object? sender, EnvironmentAvailabilityItemsChangedEventArgs e)
    {
        OnEventTriggered("ServicesChanged", new { DnsServiceInfos = e.DnsServiceInfos });
        var ccsChangedInfo = e.ServiceInfo.CreateCCSAgentChangedInfo(_latestCCSServiceEndPoint);
        if (ccsChangedInfo.HasChanged)
        {
            // Stored before raising the event, so the next notification compares against the new
            // endpoint.
            _latestCCSServiceEndPoint = ccsChangedInfo.NewServiceEndPoint;
            OnEventTriggered("CCSAgentChanged", new { CurrentCCSAgent = ccsChangedInfo.OldItem, NewCCSAgent = ccsChangedInfo.NewItem });
        }
    }
}
