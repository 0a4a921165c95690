using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     以图片为内容的开关按钮。
/// </summary>
public class ImageToggleButton : ToggleButton
{
    /// <summary>
    ///     图片。
    /// </summary>
    public static readonly StyledProperty<IImage?> ImageSourceProperty =
        ImageButton.ImageSourceProperty.AddOwner<ImageToggleButton>();

    /// <summary>
    ///     图片宽度。
    /// </summary>
    public static readonly StyledProperty<double> ImageWidthProperty =
        ImageButton.ImageWidthProperty.AddOwner<ImageToggleButton>();

    /// <summary>
    ///     图片高度。
    /// </summary>
    public static readonly StyledProperty<double> ImageHeightProperty =
        ImageButton.ImageHeightProperty.AddOwner<ImageToggleButton>();

    /// <summary>
    ///     图片拉伸方式。
    /// </summary>
    public static readonly StyledProperty<Stretch> ImageStretchProperty =
        ImageButton.ImageStretchProperty.AddOwner<ImageToggleButton>();

    /// <summary>
    ///     图片。
    /// </summary>
    public IImage? ImageSource
    {
        // The property is ImageButton's, added to this type with AddOwner, so its default value
        // and metadata come from ImageButton's registration; the same holds for the other three
        // image properties.
        get => GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    /// <summary>
    ///     图片宽度。
    /// </summary>
    public double ImageWidth
    {
        get => GetValue(ImageWidthProperty);
        set => SetValue(ImageWidthProperty, value);
    }

    /// <summary>
    ///     图片高度。
    /// </summary>
    public double ImageHeight
    {
        get => GetValue(ImageHeightProperty);
        set => SetValue(ImageHeightProperty, value);
    }

    /// <summary>
    ///     图片拉伸方式。
    /// </summary>
    public Stretch ImageStretch
    {
        get => GetValue(ImageStretchProperty);
        set => SetValue(ImageStretchProperty, value);
    }
}
