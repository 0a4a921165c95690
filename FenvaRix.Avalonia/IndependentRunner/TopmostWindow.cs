using Avalonia;
using Avalonia.Controls;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 置顶显示的浮窗，内容按 <see cref="Scale"/> 缩放
/// </summary>
public class TopmostWindow : Window
{
    /// <summary>
    /// 内容的缩放比例
    /// </summary>
    public static readonly StyledProperty<double> ScaleProperty =
        AvaloniaProperty.Register<TopmostWindow, double>(nameof(Scale), 1);

    /// <summary>
    /// 内容的缩放比例
    /// </summary>
    public double Scale
    {
        get => GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }

    /// <summary>
    /// 窗口是否已关闭
    /// </summary>
    public bool IsClosed { get; private set; }

    /// <inheritdoc />
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        IsClosed = true;
    }
}
