/*
 * Two-value converter that shows a double as text only while a bool flag is true. Convert expects
 * exactly a double followed by a bool and returns UnsetValue otherwise. A false flag yields an
 * empty string. A true flag formats the number with two decimals in the binding culture and shows
 * NaN as 0. ConvertBack parses the text back into the double and leaves the flag untouched.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UI_WPF.Converters
{
    public class DoubleToggleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return DependencyProperty.UnsetValue;
            }

            double doubleValue;
            bool enableParameter;

            object val0 = values[0];
            if (val0 is double)
            {
                doubleValue = (double)val0;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            object val1 = values[1];
            if (val1 is bool)
            {
                enableParameter = (bool)val1;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            if (!enableParameter)
            {
                doubleValue = double.NaN;
                return string.Empty;
            }
            else
            {
                if (double.IsNaN(doubleValue))
                {
                    doubleValue = 0;
                }
            }

            // N2 groups thousands and rounds, so 1234.567 in en-US becomes "1,234.57".
            return doubleValue.ToString("N2", culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            string inputValue = value as string;
            double doubleValue = double.NaN;

            // Empty, blank or unparsable text all come back as NaN, which Convert later shows as
            // 0.00 while the flag is true.
            if (!string.IsNullOrWhiteSpace(inputValue))
            {
                if (!double.TryParse(inputValue, NumberStyles.Any, culture, out doubleValue))
                {
                    doubleValue = double.NaN;
                }
            }

            // Binding.DoNothing in the second slot keeps the bool source from being written.
            return new object[] { doubleValue, Binding.DoNothing };
        }
    }
}
