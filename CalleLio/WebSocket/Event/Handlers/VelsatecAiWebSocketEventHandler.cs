/*
 * Base class for module event handlers. Subclasses subscribe to their source services in
 * Initialize, undo that in Dispose, and call OnEventTriggered to publish. Each publish builds the
 * name Module/SubEvent and a JSON message whose method is Event/Module and whose params carry the
 * sub-event name and data. It then raises EventTriggered with both.
 */
using CalleLio.Utils;
using CalleLio.WebSocket.Models;
using System;
using System.Text.Json;

namespace CalleLio.WebSocket.Event.Handlers;

/// <summary>
/// WebSocket 事件处理程序抽象类
/// </summary>
internal abstract class VelsatecAiWebSocketEventHandler : IVelsatecAiWebSocketEventHandler
{
    /// <summary>
    /// 模块名称
    /// </summary>
    public abstract string ModuleName { get; }

    /// <summary>
    /// 初始化 WebSocket 事件处理程序
    /// </summary>
    public abstract void Initialize();

    /// <summary>
    /// 释放资源
    /// </summary>
    public abstract void Dispose();

    /// <summary>
    /// WebSocket 事件触发时产生该事件
    /// </summary>
    public event EventHandler<VelsatecAiWebSocketEventArgs>? EventTriggered;

    /// <summary>
    /// 子类需要触发某个事件时，应该调用该方法，否则主程序无法收到相应的事件通知
    /// </summary>
    protected void OnEventTriggered(string subNodeName, object data)
    {
        // For example, ModuleName Feedback with sub-node ClassStartFailed gives
        // Feedback/ClassStartFailed, the name carried in the event args.
        var eventFullName = string.Concat(ModuleName, "/", subNodeName);
        var eventData = BuildEventData(ModuleName, subNodeName, data);
        // If nothing is attached, the event is dropped without error.
        EventTriggered?.Invoke(this, new VelsatecAiWebSocketEventArgs(eventFullName, eventData));
    }

    /// <summary>
    /// 子类需要触发某个兼容性反馈事件时，应该调用该方法，否则主程序无法收到相应的事件通知
    /// </summary>
    [Obsolete("请不要使用这个方法，新定义的协议不应该使用这个，目前只有以下事件使用：Feedback/ClassStarted、Feedback/ClassStopped")]
    protected virtual void OnCompatibleEventTriggered(string subNodeName, object data)
    {
        var eventFullName = string.Concat(ModuleName, "/", subNodeName);
        // Uses the same naming as OnEventTriggered, but the payload type also serializes a result
        // property that mirrors params.
        var eventData = BuildCompatibleEventData(ModuleName, subNodeName, data);
        EventTriggered?.Invoke(this, new VelsatecAiWebSocketEventArgs(eventFullName, eventData));
    }

    private static string BuildEventData(string rootNodeName, string subNodeName, object data)
    {
        // Serialized with the shared JsonOptions.Default, so property naming follows those options
        // wherever no JsonPropertyName is set.
        return JsonSerializer.Serialize(
            new VelsatecAiWebSocketEventData
            {
                Method = "Event/" + rootNodeName,
                Params = new VelsatecAiWebSocketEventParamsData { SubEvent = subNodeName, Data = data }
            }, JsonOptions.Default);
    }

    private static string BuildCompatibleEventData(string rootNodeName, string subNodeName, object data)
    {
        return JsonSerializer.Serialize(
            new VelsatecAiWebSocketCompatibleEventData
            {
                Method = "Event/" + rootNodeName,
                Params = new VelsatecAiWebSocketEventParamsData { SubEvent = subNodeName, Data = data }
            }, JsonOptions.Default);
    }
}
