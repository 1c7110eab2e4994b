/*
 * Value converter that negates a boolean for bindings. Convert expects a boolean and casts without
 * checking; ConvertBack is not supported, so it only suits one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VoiceNotes.Converters
{
    public class BoolReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
