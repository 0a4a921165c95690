/*
 * Converts a double height into a margin that pushes content down by exactly that amount; any
 * other value yields no margin.
 */
using System.Globalization;
 using Avalonia;
 using Avalonia.Data.Converters;
 using Avalonia.Media;
 
 namespace FenvaRix.Avalonia.IndependentRunner.Converters;
 
 public class WindowTitleToMarginConverter : IValueConverter
 {
     public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
     {
         if (value is double height)
         {
             // Only the top edge is set, e.g. a height of 32.0 gives Thickness(0, 32, 0, 0).
             return new Thickness(0, height, 0, 0);
         }
 
         return new Thickness(0, 0, 0, 0);
     }
 
     public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
     {
         // Binding back is unsupported.
         throw new NotSupportedException();
     }
 }
