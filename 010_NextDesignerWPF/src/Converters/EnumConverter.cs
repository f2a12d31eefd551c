/*
 * Shows enum values in WPF bindings by their Description attribute text, falling back to the
 * member name, and lists an enum type's member names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace NextDesignerWPF.Converters
{
    public class EnumConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is Enum)
            {
                return GetDescription((Enum)value);
            }

            // Null or non-enum input yields UnsetValue, so the binding uses its fallback value
            // instead.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Looks up the field named by ToString; a member without DescriptionAttribute, or a
        /// combined flags value such as "A, B" that matches no field, returns the ToString text.
        /// </summary>
        public static string GetDescription(Enum en)
        {
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            return en.ToString();
        }

        /// <summary>
        /// Returns raw member names, not Description texts; T must be an enum type or GetNames
        /// throws.
        /// </summary>
        public static IEnumerable<string> GetValues<T>()
        {
            return System.Enum.GetNames(typeof(T)).ToList();
            
        }
    }
}
