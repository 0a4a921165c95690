/*
 * WebSocket server contract: Initialize sets it up, and SendEventMessage pushes named events, with
 * or without secure communication.
 */
using System;

namespace CalleLio.WebSocket;

public interface IVelsatecAiWebSocketServer : IDisposable
{
    /// <summary>
    /// 初始化服务
    /// </summary>
    void Initialize();

    void SendEventMessage(string eventFullName, string eventData, bool isSecureCommunicationRequired);
}
