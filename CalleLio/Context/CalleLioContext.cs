/*
 * Every property is required and init-only, so a context must be built with all values at once and
 * cannot change afterwards.
 */
namespace CalleLio.Context;

/// <summary>
/// CalleLio 全局上下文
/// </summary>
public class CalleLioContext : ICalleLioContext
{
    public required string ProduceName { get; init; }

    public required string AppCode { get; init; }

    public required string ProduceDisplayName { get; init; }

    public required VelsatecAiPathContext PathContext { get; init; }

    public required VelsatecAiReporterContext ReporterContext { get; init; }

    public required VelsatecAiCommunicationContext CommunicationContext { get; init; }
}
