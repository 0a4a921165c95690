/*
 * Contract for one classroom AI strategy. It is set up with Initialize, driven through
 * CreateAsync, StartAsync and StopAsync, and fed behaviour data through
 * EnqueueBehaviourAnalysisData. Its properties expose the class uid, start time, maximum duration,
 * account, and the Garvifen and media endpoints. Its events report health changes and timeouts.
 */
using System;
using System.Threading.Tasks;
using CalleLio.Account;
using CalleLio.ServiceDiscovery;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom.Models;
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy;

interface IAiStrategy : IDisposable
{
    #region 属性

    /// <summary>
    /// Tells which AiStrategyType variant implements this contract.
    /// </summary>
    AiStrategyType StrategyType { get; }

    /// <summary>
    /// 是否初始化
    /// </summary>
    bool Initialized { get; }

    /// <summary>
    /// 课堂唯一Id
    /// </summary>
    string Uid { get; }

    /// <summary>
    /// 最大课堂时长
    /// </summary>
    int MaxDuration { get; }

    /// <summary>
    /// 课堂开始时间
    /// </summary>
    long StartTime { get; }

    /// <summary>
    /// 是否正在运行中
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// 账号信息
    /// </summary>
    AccountInfo? Account { get; }

    /// <summary>
    /// 授课中心的Garvifen服务点
    /// </summary>
    ServiceEndPoint GarvifenServer { get; }
    
    /// <summary>
    /// 授课中心的Media服务点
    /// </summary>
    ServiceEndPoint MediaProxyServer { get; }

    #endregion

    #region 方法

    #endregion

    #region 事件

    /// <summary>
    /// 课堂健康状态变化事件
    /// </summary>
    event EventHandler<AiClassroomHealthChangedEventArgs> HealthChanged;
    
    event EventHandler<AiClassroomTimeoutEventArgs> ClassroomTimeout;

    #endregion
    
    void Initialize(AiStrategyConfig aiStrategyConfig);
    Task<FlowExecutionResult> CreateAsync();
    Task<FlowExecutionResult> StartAsync();
    /// <summary>
    /// Unlike CreateAsync and StartAsync, StopAsync returns algorithm data together with the flow
    /// result.
    /// </summary>
    Task<FlowExecutionResult<AiClassroomAlgorithmData>> StopAsync();
    void EnqueueBehaviourAnalysisData(ClassroomBehaviourAnalysisData behaviourAnalysisData);
}
