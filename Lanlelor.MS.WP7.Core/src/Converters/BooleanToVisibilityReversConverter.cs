/*
 * Inverse of the boolean-to-visibility mapping: true gives Collapsed, while null or false gives
 * Visible; ConvertBack gives true only for Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lanlelor.MS.WP7.Core.Converters
{
    public class BooleanToVisibilityReversConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value counts as false; a non-null value must be a bool for the cast to
            // succeed.
            return value != null && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && (Visibility)value == Visibility.Collapsed;
        }

        #endregion
    }

}
