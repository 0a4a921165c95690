/*
 * Contract for the behaviour IPC service: it is set up with Initialize and released through
 * IDisposable.
 */
using System;

namespace CalleLio.Behaviour;

public interface IBehaviourIpcService : IDisposable
{
    /// <summary>
    /// 初始化Ipc处理的回调
    /// </summary>
    void Initialize();
}
