namespace CalleLio.Context;

/// <summary>
/// 通讯上下文
/// </summary>
public class VelsatecAiCommunicationContext
{
    /// <summary>
    /// 访问 UDI 服务的令牌
    /// </summary>
    public required string UdiToken { get; init; }
}
