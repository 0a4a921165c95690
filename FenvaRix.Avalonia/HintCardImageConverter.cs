/*
 * Turns a card image type into the image resource named Image plus the enum name, and gives no
 * image for None or any non-enum value.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace FenvaRix.Avalonia;

/// <summary>
/// 卡片图片类型转图片：<see cref="StyledCardImageType.None"/> 无图片，其余取资源中同名的图片，如 Success 取 Image.Success
/// </summary>
public class HintCardImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Example: Success looks up Image.Success. A null Application.Current also gives null.
        return value is StyledCardImageType type and not StyledCardImageType.None
            ? Application.Current?.FindResource($"Image.{type}")
            : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
