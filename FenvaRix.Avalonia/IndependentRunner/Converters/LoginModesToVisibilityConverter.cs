/*
 * Gives a bool saying whether the bound login mode appears in the list passed as the converter
 * parameter, for use as a visibility flag.
 */
using System.Collections;
using System.Globalization;
using Avalonia.Data.Converters;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;

namespace FenvaRix.Avalonia.IndependentRunner.Converters;

/// <summary>
/// 登录方式是否在参数给出的登录方式列表中
/// </summary>
public class LoginModesToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A value that is not a LoginMode, or a parameter that is not an IList, gives false.
        // Contains compares the boxed enum by value.
        return value is LoginMode loginMode && parameter is IList loginModes && loginModes.Contains(loginMode);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
