using Avalonia;
using Avalonia.Media;

namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     带有悬停、按下、禁用状态画刷的按钮。外观见 Themes/Controls.axaml，可用样式类：Large、Huge、Minor、
///     TransparentMinor、Text。
/// </summary>
public class Button : Avalonia.Controls.Button
{
    /// <summary>
    ///     鼠标悬停时的背景。
    /// </summary>
    public static readonly StyledProperty<IBrush?> HoverBackgroundProperty =
        AvaloniaProperty.Register<Button, IBrush?>(nameof(HoverBackground));

    /// <summary>
    ///     按下时的背景。
    /// </summary>
    public static readonly StyledProperty<IBrush?> PressedBackgroundProperty =
        AvaloniaProperty.Register<Button, IBrush?>(nameof(PressedBackground));

    /// <summary>
    ///     禁用时的背景。
    /// </summary>
    public static readonly StyledProperty<IBrush?> DisabledBackgroundProperty =
        AvaloniaProperty.Register<Button, IBrush?>(nameof(DisabledBackground));

    /// <summary>
    ///     鼠标悬停时的前景。
    /// </summary>
    public static readonly StyledProperty<IBrush?> HoverForegroundProperty =
        AvaloniaProperty.Register<Button, IBrush?>(nameof(HoverForeground));

    /// <summary>
    ///     按下时的前景。
    /// </summary>
    public static readonly StyledProperty<IBrush?> PressedForegroundProperty =
        AvaloniaProperty.Register<Button, IBrush?>(nameof(PressedForeground));

    /// <summary>
    ///     鼠标悬停时的背景。
    /// </summary>
    public IBrush? HoverBackground
    {
        get => GetValue(HoverBackgroundProperty);
        set => SetValue(HoverBackgroundProperty, value);
    }

    /// <summary>
    ///     按下时的背景。
    /// </summary>
    public IBrush? PressedBackground
    {
        get => GetValue(PressedBackgroundProperty);
        set => SetValue(PressedBackgroundProperty, value);
    }

    /// <summary>
    ///     禁用时的背景。
    /// </summary>
    public IBrush? DisabledBackground
    {
        get => GetValue(DisabledBackgroundProperty);
        set => SetValue(DisabledBackgroundProperty, value);
    }

    /// <summary>
    ///     鼠标悬停时的前景。
    /// </summary>
    public IBrush? HoverForeground
    {
        get => GetValue(HoverForegroundProperty);
        set => SetValue(HoverForegroundProperty, value);
    }

    /// <summary>
    ///     按下时的前景。
    /// </summary>
    public IBrush? PressedForeground
    {
        get => GetValue(PressedForegroundProperty);
        set => SetValue(PressedForegroundProperty, value);
    }
}
