namespace CalleLio.Strategy.Models;

/// <summary>
/// 课堂Ai策略类型
/// </summary>
public enum AiStrategyType
{
    /// <summary>
    /// 未知
    /// </summary>
    Unknown,
    /// <summary>
    /// 轻量化DF16策略
    /// </summary>
    DF16Light,
    /// <summary>
    /// DF16策略
    /// </summary>
    DF16,
    /// <summary>
    /// 边缘计算DF15策略
    /// </summary>
    DF15,
    /// <summary>
    /// 智流策略
    /// </summary>
    Flux,
}
