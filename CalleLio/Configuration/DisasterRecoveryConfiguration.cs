/*
 * Keeps one recording save record as JSON. Reading returns the record or null, and writing
 * replaces it.
 */
using CalleLio.DisasterRecovery;
using Sytazo.Configurations;

namespace CalleLio.Configuration;

/// <summary>
/// 录课数据保存配置
/// </summary>
public class DisasterRecoveryConfiguration : ComplexConfiguration
{
    /// <summary>
    /// 保存信息
    /// </summary>
    public DisasterRecoverySaveInfo? SaveInfo
    {
        get => GetJsonValue<DisasterRecoverySaveInfo>();
        set => SetJsonValue(value);
    }
}
