/*
 * One-way converter that shows a byte count as whole kilobytes. Integer division rounds down, so
 * 1,500 gives "1 KB" and 1,023 gives "0 KB".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VoiceNotes.Converters
{
    public class ByteToKBConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int bytes = 0;
            // Only a boxed int is read; any other value, including null, is shown as "0 KB".
            if (value is int)
            {
                bytes = (int)value;
            }
            return string.Format("{0} KB", bytes / 1024);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
