/*
 * Holds one boolean setting, stored through the configuration base class, that reads as false
 * until it is set.
 */
using Sytazo.Configurations;

namespace CalleLio.Configuration;

/// <summary>
/// 兼容性配置
/// </summary>
public class ClassroomDataCollectionConfiguration : ComplexConfiguration
{
    /// <summary>
    /// 是否使用测试环境
    /// </summary>
    public bool UseTestEnvironment
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }
}
