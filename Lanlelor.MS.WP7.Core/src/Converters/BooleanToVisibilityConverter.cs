/*
 * Maps a boolean to visibility: true gives Visible, while null or false gives Collapsed;
 * ConvertBack gives true only for Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lanlelor.MS.WP7.Core.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A null value counts as false; a non-null value must be a bool, or the cast throws
            // InvalidCastException.
            return value != null && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && (Visibility)value == Visibility.Visible;
        }

        #endregion
    }

}
