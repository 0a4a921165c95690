/*
 * Turns a status icon type into the image resource named Image plus the enum name. None or any
 * non-enum value gives no image.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace FenvaRix.Avalonia.IndependentRunner.Converters;

/// <summary>
/// 状态图标类型转图片：<see cref="StatusIconType.None"/> 无图片，其余取资源中同名的图片，如 Success 取 Image.Success
/// </summary>
public class StatusIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Example: Success looks up Image.Success. A null Application.Current also gives null.
        return value is StatusIconType type and not StatusIconType.None
            ? Application.Current?.FindResource($"Image.{type}")
            : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
