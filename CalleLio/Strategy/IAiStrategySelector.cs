/*
 * Builds the strategy instance to use from a build configuration.
 */
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy;

interface IAiStrategySelector
{
    /// <summary>
    /// 获取应用策略接口
    /// </summary>
    IAiStrategy CreateAppStrategy(AiStrategyBuildConfiguration configuration);
}
