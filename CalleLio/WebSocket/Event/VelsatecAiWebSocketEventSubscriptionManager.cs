using CalleLio.Logging;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp.Server;

namespace CalleLio.WebSocket.Event;

/// <summary>
/// 用于管理 WebSocket 订阅者注册的事件
/// </summary>
internal static class VelsatecAiWebSocketEventSubscriptionManager
{
    /// <summary>
    /// WebSocket 订阅者及其订阅事件
    /// </summary>
    private static ConcurrentDictionary<string, IReadOnlyList<string>> Subscriptions { get; } = new();

    /// <summary>
    /// 指示指定的订阅者是否先前已订阅指定的事件
    /// </summary>
    /// <param name="webSocketBehaviorId">WebSocket 订阅者 ID</param>
    /// <param name="method">事件方法名</param>
    /// <returns>如果是，则为 true， 否则 false</returns>
    public static bool IsSubscribed(string webSocketBehaviorId, string method)
    {
        // A client with no entry has subscribed to nothing.
        if (!Subscriptions.TryGetValue(webSocketBehaviorId, out var events)) return false;
        // Prefix match: a subscription "Feedback" covers "Feedback/ClassStarted". Because it is a
        // plain string prefix, "Feed" would match as well.
        return events.Any(method.StartsWith);
    }

    /// <summary>
    /// 订阅事件
    /// </summary>
    /// <param name="webSocketBehaviorId">WebSocket 订阅者 ID</param>
    /// <param name="method">事件方法名</param>
    public static void AddSubscription(string webSocketBehaviorId, string method)
    {
        Log.Message($"[WebSocket] 注册针对订阅者({webSocketBehaviorId})的事件{method}订阅");
        // Check then add is not atomic; TryAdd keeps a second caller from replacing a list that is
        // already there.
        if (!Subscriptions.ContainsKey(webSocketBehaviorId))
        {
            Subscriptions.TryAdd(webSocketBehaviorId, new List<string>());
        }

        var events = Subscriptions[webSocketBehaviorId];
        // Adding the same method twice does nothing.
        if (events.Contains(method)) return;
        // Builds a new list and swaps it in rather than changing the old one, so readers iterating
        // the old list are not disturbed. Two adds at once can still lose one of the two.
        var newEventList = new List<string>(events) { method };
        Subscriptions[webSocketBehaviorId] = newEventList;
    }

    /// <summary>
    /// 移除订阅事件
    /// </summary>
    /// <param name="webSocketBehaviorId">WebSocket 订阅者 ID</param>
    /// <param name="method">事件方法名</param>
    public static void RemoveSubscription(string webSocketBehaviorId, string method)
    {
        Log.Message($"[WebSocket] 移除注册针对订阅者({webSocketBehaviorId})的事件{method}订阅");
        // Removing from an unknown client, or a method it never subscribed to, does nothing.
        if (!Subscriptions.TryGetValue(webSocketBehaviorId, out var events)) return;
        if (events.Contains(method))
        {
            var newEventList = new List<string>(events);
            newEventList.Remove(method);
            Subscriptions[webSocketBehaviorId] = newEventList;
        }
    }

    /// <summary>
    /// 指示指定的订阅者是否先前已订阅指定的事件
    /// </summary>
    /// <param name="session">WebSocket 订阅者</param>
    /// <param name="method">事件方法名</param>
    /// <returns>如果是，则为 true， 否则 false</returns>
    public static bool IsSubscribed(this IWebSocketSession session, string method) =>
        IsSubscribed(session.ID, method);

    /// <summary>
    /// 订阅事件
    /// </summary>
    /// <param name="behavior">WebSocket 订阅者</param>
    /// <param name="method">事件方法名</param>
    public static void AddSubscription(this VelsatecAiWebSocketBehavior behavior, string method) =>
        AddSubscription(behavior.ID, method);

    /// <summary>
    /// 移除订阅事件
    /// </summary>
    /// <param name="behavior">WebSocket 订阅者</param>
    /// <param name="method">事件方法名</param>
    public static void RemoveSubscription(this VelsatecAiWebSocketBehavior behavior, string method) =>
        RemoveSubscription(behavior.ID, method);
}
