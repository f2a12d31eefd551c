/*
 * Value converters for WPF bindings: parameter visibility from user mode or exposure, ratio to
 * percentage, and radians to degree text with its reverse. UnitConverter keeps the unit of its
 * most recent Convert call in a field, and ConvertBack reads that field rather than its parameter,
 * so a back-conversion follows whatever unit the same instance last converted forward.
 * ParameterValueConverter returns its input unchanged and PropertyNameToKeyConverter always
 * returns the string "value".
 */
using NextDesignerElements.Enums;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using NextDesignerElements.Parameters;
using NextDesignerElements;
using NextDesignerWPF.ViewModel;
using UI_WPF.Services;

namespace NextDesignerWPF.Converters
{
    public class ParameterValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The parameter has to be a UnitType because of this cast, even though the value is
            // returned as it came.
            var unitType = (UnitType)parameter;

            if (value is ParameterDouble)
            {
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ParameterVisibilityToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a Parameter is cast to UserMode, which throws for any other
            // type; null shows as collapsed.
            var param = value as Parameter;
            var isvisable = false;
            if (param == null)
            {
                isvisable = value != null && VisibilityService.IsParameterVisable((UserMode)value);
            }
            else
            {
                // For a Parameter, visibility follows its Exposure setting through
                // VisibilityService.
                isvisable = VisibilityService.IsParameterVisable(param.Exposure);
            }

            if (isvisable)
            {
                return System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PropertyNameToKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "value";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class RatioToPercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double; 0.25 becomes 25.
            return (double)value * 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringvalue = (string)value;

            double result = double.NaN;
            // TryParse sets result to 0 when the text does not parse, so invalid input gives 0
            // rather than NaN; "25" gives 0.25.
            double.TryParse(stringvalue, out result);
            return result / 100;
        }
    }







public class UnitConverter : IMultiValueConverter
    {
        private object _unitType;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var unitType = parameter.ToString();
            // ConvertBack depends on this stored unit, so it has to run after a Convert on the
            // same instance.
            _unitType = unitType; // Store the unit type for ConvertBack

            switch (unitType)
            {
                case "Radians":
                    double radians = (double)value;
                    // N2 formats with two decimals and the current culture's separators: Math.PI /
                    // 2 gives 90.00 in an English culture.
                    double degrees = radians * (180.0 / Math.PI); // Convert radians to degrees
                    return degrees.ToString("N2");

                default:
                    return ((double)value).ToString();
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            // Slot 0 carries the number and slot 1 the unit name; a non-double number or a missing
            // unit returns UnsetValue, so the binding treats it as having no value.
            if (!(values[0] is double) || values[1] == null)
            {
                return DependencyProperty.UnsetValue;
            }
            return Convert(values[0], targetType, values[1], culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string degreesValue = (string)value;
            double result = double.NaN;

            var unitType = _unitType as string; // Retrieve the unit type
            // Only the Radians unit parses the text back: "90" becomes Math.PI / 2. Any other unit
            // returns the edited text unchanged.
            if (unitType != null && unitType == "Radians")
            {
                double.TryParse(degreesValue, out result);
                return result * (Math.PI / 180.0);
            }

            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Produces a single-element array holding the converted value, passing the second
            // target type.
            return new object[] { ConvertBack(value, targetTypes[1], parameter, culture) };
        }
    }
}
