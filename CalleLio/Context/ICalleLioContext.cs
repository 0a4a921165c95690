namespace CalleLio.Context;

/// <summary>
/// CalleLio 全局上下文接口
/// </summary>
public interface ICalleLioContext
{
    /// <summary>
    /// 贴牌后的产品名称
    /// </summary>
    string ProduceName { get; }

    /// <summary>
    /// 应用代码（用于日志系统的子目录结构）
    /// </summary>
    string AppCode { get; }
    
    /// <summary>
    /// 贴牌后的产品显示名称
    /// </summary>
    string ProduceDisplayName { get; }

    /// <summary>
    /// 环境上下文
    /// </summary>
    VelsatecAiPathContext PathContext { get; }

    /// <summary>
    /// 报告上下文
    /// </summary>
    VelsatecAiReporterContext ReporterContext { get; }

    /// <summary>
    /// 通讯上下文
    /// </summary>
    VelsatecAiCommunicationContext CommunicationContext { get; }
}
