using Avalonia;
using Avalonia.Media;

namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     以一个几何图形为图标的按钮。样式类 Close 给出关闭图标，IconSize24 给出 24 的尺寸。
/// </summary>
public class IconButton : Avalonia.Controls.Button
{
    /// <summary>
    ///     图标的几何图形。
    /// </summary>
    public static readonly StyledProperty<Geometry?> DataProperty =
        AvaloniaProperty.Register<IconButton, Geometry?>(nameof(Data));

    /// <summary>
    ///     图标的几何图形。
    /// </summary>
    public Geometry? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }
}
