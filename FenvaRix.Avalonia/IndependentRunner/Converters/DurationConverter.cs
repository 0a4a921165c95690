/*
 * Formats a recording length in seconds as mm:ss, and as hh:mm:ss once it reaches one hour.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace FenvaRix.Avalonia.IndependentRunner.Converters;

/// <summary>
/// 录制时长（秒）转文本：不足一小时为 mm:ss，否则为 hh:mm:ss
/// </summary>
public class DurationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any IConvertible value such as an int or a string is accepted, and a null value converts
        // to zero.
        var duration = TimeSpan.FromSeconds(System.Convert.ToDouble(value, culture));
        // Example: 75 gives 01:15 and 3725 gives 01:02:05.
        return duration.ToString(duration.TotalHours >= 1 ? @"hh\:mm\:ss" : @"mm\:ss", culture);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
