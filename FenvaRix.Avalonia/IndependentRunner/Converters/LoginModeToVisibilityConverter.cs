/*
 * Turns a LoginMode value into a bool by comparing it with the LoginMode passed as the converter
 * parameter, so one panel can show only for its own mode.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;

namespace FenvaRix.Avalonia.IndependentRunner.Converters;

public class LoginModeToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is LoginMode loginMode
            && parameter is LoginMode panelLoginMode)
        {
            // True only when both the bound value and the parameter are LoginMode values and
            // equal; a null or mismatched value falls through to false.
            return loginMode == panelLoginMode;
        }

        return false;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only.
        throw new NotSupportedException();
    }
}
