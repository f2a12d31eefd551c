/*
 * Turns an enum value into display text for bindings. Convert builds the key
 * "EnumTypeName_MemberName" and asks the WPFLocalizeExtension dictionary for it in the given
 * culture, or in the current UI culture if none is given. When no entry comes back, it falls back
 * to the member's Description attribute and then to the member name. ConvertBack hands the value
 * back unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.ComponentModel;
using WPFLocalizeExtension.Engine;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace UI_WPF.Converters
{
    public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.GetType().IsEnum)
            {
                return DependencyProperty.UnsetValue;
            }
            // For an enum Color with the value Red, the key is "Color_Red".
            string key = value.GetType().Name + "_" + value.ToString();
            object temp = LocalizeDictionary.Instance.GetLocalizedObject(key, null, culture ?? CultureInfo.CurrentUICulture, LocalizeDictionary.Instance.DefaultProvider);

            if (temp != null)
            {
                return temp.ToString();
            }

            return GetDescription((Enum)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public static String GetDescription(System.Enum en)
        {
            // An undefined numeric value or a flags combination such as "A, B" matches no member,
            // so its ToString text is returned.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return en.ToString();
        }

        public static IEnumerable<string> GetValues<T>()
        {
            return Enum.GetNames(typeof(T)).ToList();
        }
    }
}
