// Stand-in for AsyncImageLoader.Avalonia (not served by NuGet): the ImageBrushLoader.Source attached property,
// which loads the image behind a URL or file path and sets it as the ImageBrush's source.
using AsyncImageLoader.Loaders;
using Avalonia;
using Avalonia.Media;

namespace AsyncImageLoader;

/// <summary>
/// Loads the image named by <see cref="SourceProperty" /> into the <see cref="ImageBrush" /> it is set on.
/// </summary>
public static class ImageBrushLoader
{
    /// <summary>
    /// An http(s) URL, an avares:// or file:// URI or a file path; null or an image that cannot be loaded leaves
    /// the brush without a source.
    /// </summary>
    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<ImageBrush, string?>("Source", typeof(ImageBrushLoader));

    static ImageBrushLoader()
    {
        SourceProperty.Changed.AddClassHandler<ImageBrush>(OnSourceChanged);
    }

    public static string? GetSource(ImageBrush element) => element.GetValue(SourceProperty);

    public static void SetSource(ImageBrush element, string? value) => element.SetValue(SourceProperty, value);

    private static async void OnSourceChanged(ImageBrush brush, AvaloniaPropertyChangedEventArgs e)
    {
        var source = e.GetNewValue<string?>();
        var bitmap = source is null ? null : await BitmapLoader.LoadAsync(source);
        // A later change may have finished first; only the current source is shown.
        if (GetSource(brush) == source)
        {
            brush.Source = bitmap;
        }
    }
}
