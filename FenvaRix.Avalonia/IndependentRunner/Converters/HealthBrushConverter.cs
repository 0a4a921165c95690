/*
 * Picks the warning brush only when the health value is a boxed false. True, null or any other
 * value gets the brand brush, and both come from application resources by key.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace FenvaRix.Avalonia.IndependentRunner.Converters;

/// <summary>
/// 录制是否健康转画刷：不健康时为警告色，否则为品牌色
/// </summary>
public class HealthBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Application.Current?.FindResource(value is false ? "brush-warning-normal" : "brush-brand-normal");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
