using System;
using System.Threading.Tasks;
using CalleLio.Account;
using CalleLio.ServiceDiscovery;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom.Models;
using CalleLio.DisasterRecovery;
using CalleLio.Environment;

namespace CalleLio.Classroom;

/// <summary>
/// AI课堂服务
/// </summary>
public interface IAiClassroomService
{
    /// <summary>
    /// 是否已开启课堂
    /// </summary>
    bool HasRecordingClass { get; }

    /// <summary>
    /// 获取课堂信息
    /// </summary>
    AiClassroomInfo GetClassroomInfo(out ServiceEndPoint? garvifenServer, out ServiceEndPoint? mediaProxyServer);

    /// <summary>
    /// 加入行为数据到队列中
    /// </summary>
    /// <param name="analysisData"></param>
    void EnqueueBehaviourAnalysisData(ClassroomBehaviourAnalysisData analysisData);

    /// <summary>
    /// 课堂开启成功事件
    /// </summary>
    event EventHandler<AiClassroomStartedEventArgs>? ClassroomStarted;

    /// <summary>
    /// 课堂开启失败事件
    /// </summary>
    event EventHandler<AiClassroomStartFailedEventArgs>? ClassroomStartFailed;

    /// <summary>
    /// 课堂停止成功事件
    /// </summary>
    event EventHandler<AiClassroomStoppedEventArgs>? ClassroomStopped;

    /// <summary>
    /// 课堂结束失败事件
    /// </summary>
    event EventHandler<AiClassroomStopFailedEventArgs>? ClassroomStopFailed;
    
    /// <summary>
    /// 课堂健康状态变化事件
    /// </summary>
    event EventHandler<AiClassroomHealthChangedEventArgs>? HealthChanged;
    
    /// <summary>
    /// 课堂超时事件
    /// </summary>
    event EventHandler<AiClassroomTimeoutEventArgs>? ClassroomTimeout;

    /// <summary>
    /// 开启课堂
    /// </summary>
    /// <param name="serviceInfo">环境可用性信息</param>
    /// <param name="accountInfo">账号信息</param>
    /// <param name="bizCode">启动策略模式。可选值：normal，test_class，edge</param>
    /// <returns></returns>
    Task<FlowExecutionResult<AiClassroomStartInfo>> StartAsync(AvailabilityServiceInfo serviceInfo, AccountInfo accountInfo, string? bizCode = null);

    /// <summary>
    /// 停止课堂，生成课堂报告
    /// </summary>
    /// <returns></returns>
    Task<FlowExecutionResult<AiClassroomEndInfo>> StopAsync();

    /// <summary>
    /// 获取恢复保存信息，如果没有可恢复的配置返回 null
    /// </summary>
    /// <returns></returns>
    DisasterRecoverySaveInfo? GetRecoverySaveInfo();

    /// <summary>
    /// 检查给出的容灾保存信息是否有效
    /// </summary>
    /// <param name="saveInfo"></param>
    /// <returns></returns>
    bool IsValidRecoverySaveInfo(DisasterRecoverySaveInfo saveInfo);

    /// <summary>
    /// 退出恢复策略的AI课堂
    /// </summary>
    /// <param name="recoverySaveInfo"></param>
    Task StopRecoveryClassroomAsync(DisasterRecoverySaveInfo recoverySaveInfo);

    /// <summary>
    /// 恢复AI课堂
    /// </summary>
    void TryRestoreRecoveryClassroom(DisasterRecoverySaveInfo recoverySaveInfo);
}
