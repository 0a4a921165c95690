/*
 * Opens the single configuration file named by the path context and creates five typed sections of
 * it in the constructor. Each section is keyed by nameof of its property, so renaming a property
 * changes the key it reads and writes.
 */
using Sytazo.Configurations;
using CalleLio.Context;

namespace CalleLio.Configuration;

/// <summary>
/// 配置服务：各配置项都保存在 <see cref="VelsatecAiPathContext.ConfigFilePath"/> 这一个配置文件中，
/// 以配置项的名称区分
/// </summary>
public class ConfigurationService : IConfigurationService
{
    public ConfigurationService(ICalleLioContext context)
    {
        var file = new ConfigurationFile(context.PathContext.ConfigFilePath);
        Device = file.Of<DeviceConfiguration>(nameof(Device));
        Debug = file.Of<DebugConfiguration>(nameof(Debug));
        DisasterRecovery = file.Of<DisasterRecoveryConfiguration>(nameof(DisasterRecovery));
        Compatible = file.Of<ClassroomDataCollectionConfiguration>(nameof(Compatible));
        TimePrompt = file.Of<TimePromptConfiguration>(nameof(TimePrompt));
    }

    public DeviceConfiguration Device { get; }

    public DebugConfiguration Debug { get; }

    public DisasterRecoveryConfiguration DisasterRecovery { get; }

    public ClassroomDataCollectionConfiguration Compatible { get; }

    public TimePromptConfiguration TimePrompt { get; }
}
