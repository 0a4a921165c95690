using CalleLio.DisasterRecovery;

namespace CalleLio.Strategy;

/// <summary>
/// 可恢复的策略
/// </summary>
interface IRecoverableStrategy : IAiStrategy
{
    /// <summary>
    /// 获取课堂恢复信息
    /// </summary>
    DisasterRecoverySaveInfo GetAiStrategySaveInfo();

    /// <summary>
    /// 恢复当前策略
    /// </summary>
    /// <param name="recoverySaveInfo">恢复信息</param>
    void RecoveryAiStrategyBySaveInfo(DisasterRecoverySaveInfo recoverySaveInfo);
}
