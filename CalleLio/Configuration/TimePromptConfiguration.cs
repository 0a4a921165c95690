/*
 * Settings for class-time announcements. Unset values fall back to 45 for trigger, 10 for delay
 * and 60 for hint time.
 */
using Sytazo.Configurations;

namespace CalleLio.Configuration;

/// <summary>
/// 上下课时间Prompt播报配置
/// </summary>
public class TimePromptConfiguration : ComplexConfiguration
{
    /// <summary>
    ///     播报触发时间
    /// </summary>
    public long TriggerTime
    {
        get => GetInt64() ?? 45L;
        set => SetValue(value);
    }

    /// <summary>
    ///     延迟播报时间，当课时小于播报触发时间时后置，等待延迟时间过后再播报
    /// </summary>
    public long DelayTime
    {
        get => GetInt64() ?? 10L;
        set => SetValue(value);
    }
    /// <summary>
    /// 播报时间
    /// </summary>
    public int HintTime {
        // Read as a 32-bit value, unlike the two 64-bit settings above.
        get => GetInt32() ?? 60;
        set => SetValue(value);
    }
}
