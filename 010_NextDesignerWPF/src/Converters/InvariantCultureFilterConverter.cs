/*
 * Filters a culture list for binding, removing the invariant culture, whose Name is empty, so only
 * named cultures remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using WPFLocalizeExtension.Engine;

namespace NextDesignerWPF.Converters
{
    public class InvariantCultureFilterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable<CultureInfo> cultures = value as IEnumerable<CultureInfo>;
            if (cultures != null)
            {
                return cultures.Where(c => !string.IsNullOrEmpty(c.Name)).ToList();
            }
            else
            {
                // Input that is not a culture sequence gives an empty sequence rather than
                // failing.
                return Enumerable.Empty<CultureInfo>();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; the binding must not write back.
            throw new NotSupportedException();
        }
    }
}
