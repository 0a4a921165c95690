using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Media;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 控件在水平方向上的平移动画（在 UI 线程上调用）。
/// </summary>
public class TranslateXAnimator
{
    private readonly Control _target;

    /// <summary>
    /// 为控件创建平移动画。
    /// </summary>
    /// <param name="target">被平移的控件</param>
    public TranslateXAnimator(Control target)
    {
        _target = target;
    }

    /// <summary>
    /// 将控件的水平偏移从 <paramref name="from"/> 缓动到 <paramref name="to"/>。
    /// </summary>
    /// <param name="from">起始偏移</param>
    /// <param name="to">结束偏移</param>
    /// <param name="duration">动画时长</param>
    public async Task TranslateAsync(double from, double to, TimeSpan duration)
    {
        if (_target.RenderTransform is not TranslateTransform transform)
        {
            _target.RenderTransform = transform = new TranslateTransform();
        }

        var stopwatch = Stopwatch.StartNew();
        while (stopwatch.Elapsed < duration)
        {
            // 三次缓出：开始快、结束慢。
            var progress = 1 - Math.Pow(1 - stopwatch.Elapsed / duration, 3);
            transform.X = from + (to - from) * progress;
            await Task.Delay(16);
        }

        transform.X = to;
    }
}
