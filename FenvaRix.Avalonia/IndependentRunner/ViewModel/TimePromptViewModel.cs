/*
 * Holds the numbers shown by the over-time prompt during a recording. Create works out elapsed and
 * remaining minutes from the class start time and maximum duration, and takes the extension length
 * and the countdown from TimePromptConfiguration. The caller then calls Tick once per second until
 * IsTimeout becomes true. The Countdown setter also announces IsTimeout, since that derived
 * property has no field of its own.
 */
using CalleLio.Configuration;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 录制中时间提示（超时提示）的视图模型：已录制的时长，以及不延长时自动结束前的倒计时。
/// </summary>
public class TimePromptViewModel : ObservableObject
{
    private int _countdown;

    /// <summary>
    /// 已录制的分钟数。
    /// </summary>
    public long ElapsedMinutes { get; private init; }

    /// <summary>
    /// 距课堂最大时长还剩的分钟数。
    /// </summary>
    public long RemainingMinutes { get; private init; }

    /// <summary>
    /// 一次延长的分钟数。
    /// </summary>
    public long DelayTime { get; private init; }

    /// <summary>
    /// 自动结束前剩余的秒数。
    /// </summary>
    public int Countdown
    {
        get => _countdown;
        private set
        {
            // SetProperty returns true only when the value changed, so IsTimeout is announced only
            // then: the step from 1 to 0 flips it, and later 0-to-0 ticks raise nothing.
            if (SetProperty(ref _countdown, value))
            {
                OnPropertyChanged(nameof(IsTimeout));
            }
        }
    }

    /// <summary>
    /// 倒计时已结束，应自动结束录制。
    /// </summary>
    public bool IsTimeout => Countdown <= 0;

    /// <summary>
    /// 按时间提示配置和课堂的开始时间、最大时长创建提示。
    /// </summary>
    /// <param name="configuration">时间提示配置</param>
    /// <param name="startTime">课堂开始时间（Unix 毫秒）</param>
    /// <param name="maxDuration">课堂最大时长（分钟）</param>
    public static TimePromptViewModel Create(TimePromptConfiguration configuration, long startTime, int maxDuration)
    {
        // Integer division keeps whole minutes only: a start 150,000 ms ago gives 2.
        var elapsedMinutes = (DateTimeOffset.Now.ToUnixTimeMilliseconds() - startTime) / 60_000;
        // RemainingMinutes is floored at 0, so a maximum of 45 with 50 minutes elapsed gives 0,
        // not -5.
        return new TimePromptViewModel
        {
            ElapsedMinutes = elapsedMinutes,
            RemainingMinutes = Math.Max(maxDuration - elapsedMinutes, 0),
            DelayTime = configuration.DelayTime,
            Countdown = configuration.HintTime,
        };
    }

    /// <summary>
    /// 倒计时走过一秒。
    /// </summary>
    public void Tick()
    {
        // Clamped at 0 so ticks after the timeout keep IsTimeout true and never make the countdown
        // negative.
        Countdown = Math.Max(Countdown - 1, 0);
    }
}
