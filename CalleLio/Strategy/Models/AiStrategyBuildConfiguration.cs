using CalleLio.Account;
using CalleLio.Environment;

namespace CalleLio.Strategy.Models;

/// <summary>
///     算法策略的构建参数
/// </summary>
internal class AiStrategyBuildConfiguration
{
    /// <summary>
    ///     环境信息
    /// </summary>
    public required AvailabilityServiceInfo EnvironmentInfo { get; init; }

    /// <summary>
    ///     账户信息
    /// </summary>
    public required AccountInfo AccountInfo { get; init; }

    /// <summary>
    /// Optional, unlike the required members above.
    /// </summary>
    public string? BizCode { get; set; }
}
