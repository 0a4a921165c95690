/*
 * Picks the error brush when the warning flag is a boxed true, and otherwise picks the secondary
 * border brush. Both are looked up from application resources.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace FenvaRix.Avalonia.IndependentRunner.Converters;

/// <summary>
/// 输入框是否显示警告转边框画刷：警告时为错误色，否则为普通边框色
/// </summary>
public class TextBoxBorderBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Application.Current?.FindResource(value is true ? "brush-error-normal" : "brush-border-secondary");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
