/*
 * Three one-way converters turn DF16 flags into display values: the online flag becomes a green or
 * red brush or an online or offline label, and the bound-elsewhere flag becomes a hint. The hint
 * is an empty string when the box is not bound elsewhere.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace FenvaRix.Avalonia.DF16BindingTools;

/// <summary>
/// DF16是否在线转文字颜色：在线为绿色，离线为红色
/// </summary>
public class DF16BindingStatusConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed true counts as online; false, null or any non-bool value gives red.
        return value is true ? Brushes.Green : Brushes.Red;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Converting back is unsupported, so a two-way binding on these converters throws here.
        throw new NotSupportedException();
    }
}

/// <summary>
/// DF16是否在线转文字
/// </summary>
public class DF16BindingStatusTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is true ? "（在线）" : "（离线）";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// DF16是否已绑定场地转提示文字，未绑定时无提示
/// </summary>
public class DF16BindingOtherDeviceHintTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is true ? "（已绑定其他场地）" : string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
