/*
 * Draws a bar from the left edge whose width is the control width times the largest absolute
 * sample in the latest buffer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 麦克风音量条：按最近一段采集数据的峰值画出相应长度的条。
/// </summary>
public class MicrophoneVisualizer : Control
{
    /// <summary>
    /// 音量峰值，0 到 1。
    /// </summary>
    private double _peak;

    /// <summary>
    /// 用一段采集数据（32 位浮点采样）更新音量条。
    /// </summary>
    /// <param name="bytesRecorded">数据中有效的字节数</param>
    /// <param name="data">采集数据</param>
    public void UpdateVisual(int bytesRecorded, byte[] data)
    {
        var peak = 0f;
        // Only whole four-byte floats are read, so a trailing partial sample is skipped. A buffer
        // with zero valid bytes gives an empty bar.
        for (var i = 0; i + 4 <= bytesRecorded; i += 4)
        {
            peak = Math.Max(peak, Math.Abs(BitConverter.ToSingle(data, i)));
        }

        // Clamping at 1 keeps a clipped sample from drawing past the control.
        _peak = Math.Min(peak, 1);
        InvalidateVisual();
    }

    /// <inheritdoc />
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // DodgerBlue is used when the brand brush resource is missing or is not a brush.
        var brush = this.FindResource("brush-brand-normal") as IBrush ?? Brushes.DodgerBlue;
        context.DrawRectangle(brush, null, new Rect(0, 0, Bounds.Width * _peak, Bounds.Height));
    }
}
