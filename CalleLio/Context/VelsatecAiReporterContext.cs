namespace CalleLio.Context;

/// <summary>
/// 报告上下文
/// </summary>
public class VelsatecAiReporterContext
{
    /// <summary>
    /// ES 上报的来源类型
    /// </summary>
    public required string EsSourceType { get; init; }
}
