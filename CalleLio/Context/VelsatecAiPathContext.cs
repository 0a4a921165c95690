namespace CalleLio.Context;

/// <summary>
/// 路径上下文
/// </summary>
public class VelsatecAiPathContext
{
    /// <summary>
    /// 配置文件路径
    /// </summary>
    public required string ConfigFilePath { get; init; }

    /// <summary>
    /// 日志文件夹
    /// </summary>
    public required string LogFilePath { get; init; }

    /// <summary>
    /// 临时文件夹
    /// </summary>
    public required string TempPath { get; init; }
}
