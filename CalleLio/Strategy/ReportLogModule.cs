namespace CalleLio.Strategy;

/// <summary>
/// 上报日志的模块名
/// </summary>
internal static class ReportLogModule
{
    /// <summary>
    /// 策略模块
    /// </summary>
    public const string Strategy = "Strategy";
}
