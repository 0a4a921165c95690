/*
 * Creates the module event handlers, funnels their events into one EventTriggered event, and tears
 * them down on dispose. Initialize resolves the needed services. For each handler it then attaches
 * the forwarder before calling the handler's Initialize.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Classroom;
using CalleLio.Environment;
using CalleLio.IotAgent;
using CalleLio.WebSocket.Event.Handlers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace CalleLio.WebSocket.Event;

/// <summary>
/// WebSocket 事件提供类，用于管理事件处理程序
/// </summary>
internal class VelsatecAiWebSocketEventProvider : IDisposable
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Stays null until Initialize completes; Dispose checks for that and does nothing.
    /// </summary>
    [MaybeNull]
    private IReadOnlyList<IVelsatecAiWebSocketEventHandler> _eventHandlers;

    /// <summary>
    /// 实例化 WebSocket 事件提供类
    /// </summary>
    public VelsatecAiWebSocketEventProvider(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// 当需要触发事件时产生该事件
    /// </summary>
    public event EventHandler<VelsatecAiWebSocketEventArgs>? EventTriggered;

    /// <summary>
    /// 初始化 WebSocket 事件提供类
    /// </summary>
    public void Initialize()
    {
        var environmentService = _serviceProvider.GetRequiredService<IEnvironmentService>();
        var classroomService = _serviceProvider.GetRequiredService<IAiClassroomService>();
        var agentService = _serviceProvider.GetRequiredService<IIotOtaAgentService>();

        List<IVelsatecAiWebSocketEventHandler> eventHandlers =
        [
            new VelsatecAiWebSocketDnssdEventHandler(environmentService),
            new VelsatecAiWebSocketFeedbackEventHandler(classroomService),
            new VelsatecAiWebSocketDfOtaEventHandler(agentService),
        ];

        foreach (var webSocketEventHandler in eventHandlers)
        {
            // Attached before Initialize, because the handler starts listening to its service
            // there, and anything raised before this line would have no listener.
            webSocketEventHandler.EventTriggered += OnEventTriggered;
            webSocketEventHandler.Initialize();
        }

        _eventHandlers = eventHandlers;
    }

    private void OnEventTriggered(object? sender, VelsatecAiWebSocketEventArgs e)
    {
        // Re-raised with this provider as the sender; the args, including event name and JSON,
        // pass through unchanged.
        EventTriggered?.Invoke(this, e);
    }

    public void Dispose()
    {
        if (_eventHandlers is null) return;
        foreach (var webSocketEventHandler in _eventHandlers)
        {
            // Detaching before disposing stops the handler from holding a reference back to this
            // provider.
            webSocketEventHandler.EventTriggered -= OnEventTriggered;
            webSocketEventHandler.Dispose();
        }
    }
}
