/*
 * Maps a bound bool to Visibility for WPF bindings in one direction only, because ConvertBack
 * always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Quavilor.Helper
{
    public class BoolToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo cultureInfo)
        {
            // A null or non-bool value makes this cast throw.
            var boolValue = (bool)value;
            if(parameter != null)
            {
                // Only the exact string "!" inverts the value, so true with "!" gives Collapsed.
                // False gives Collapsed rather than Hidden, so the element takes no layout space.
                if((parameter as string) == "!")
                {
                    boolValue = !boolValue;
                }
            }
            if (boolValue)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo cultureInfo)
        {
            throw new NotImplementedException();
        }
    }
}
