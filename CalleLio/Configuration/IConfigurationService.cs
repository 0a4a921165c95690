using Sytazo.Configurations;
using CalleLio.Configuration;

namespace CalleLio.Configuration;

/// <summary>
/// Each property hands back one configuration section; DebugConfiguration is a plain Configuration
/// while the others are ComplexConfiguration, so they may be stored differently.
/// </summary>
public interface IConfigurationService
{
    /// <summary>
    /// 设备配置项
    /// </summary>
    DeviceConfiguration Device { get; }

    /// <summary>
    /// 调试性配置项
    /// </summary>
    DebugConfiguration Debug { get; }

    /// <summary>
    /// 录课被动数据保存配置项
    /// </summary>
    DisasterRecoveryConfiguration DisasterRecovery { get; }

    /// <summary>
    /// 兼容性配置项
    /// </summary>
    ClassroomDataCollectionConfiguration Compatible { get; }
    
    /// <summary>
    /// 上下课时间Prompt配置项
    /// </summary>
    TimePromptConfiguration TimePrompt { get; }
}
