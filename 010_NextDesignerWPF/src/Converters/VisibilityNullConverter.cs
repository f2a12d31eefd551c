/*
 * Maps a non-null binding value to Visible and null to Collapsed; converting back is not supported
 * and throws NotImplementedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NextDesignerWPF.Converters
{
    public class VisibilityNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
