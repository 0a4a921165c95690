using System;

namespace CalleLio.WebSocket.Event;

/// <summary>
/// WebSocket 事件的参数，用于表示一个事件及其持有的数据。
/// </summary>
internal class VelsatecAiWebSocketEventArgs : EventArgs
{
    /// <summary>
    /// 初始化 WebSocket 事件的参数。
    /// </summary>
    /// <param name="eventFullName">事件完整名称，一般包含模块名+/+事件名，可以用于与订阅事件进行匹配</param>
    /// <param name="eventData">事件数据内容</param>
    public VelsatecAiWebSocketEventArgs(string eventFullName, string eventData)
    {
        // The full name is "Module/SubEvent", e.g. "Feedback/ClassStarted"; subscribers match on
        // this prefix.
        EventFullName = eventFullName;
        // The data is already serialized JSON, so it is built once and sent unchanged to every
        // subscriber.
        EventData = eventData;
    }

    /// <summary>
    /// 指示该事件触发时，是否只允许满足 SSL 协议的订阅者接收。
    /// </summary>
    public bool IsSecureCommunicationRequired { get; set; } = false;

    /// <summary>
    /// 事件完整名称，一般包含模块名+/+事件名，可以用于与订阅事件进行匹配
    /// </summary>
    public string EventFullName { get; }

    /// <summary>
    /// 事件数据内容
    /// </summary>
    public string EventData { get; }
}
