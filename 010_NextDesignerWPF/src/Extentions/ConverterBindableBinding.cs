/*
 * XAML markup extension that combines a value binding and a parameter binding into a MultiBinding
 * converted by UnitConverter, which receives the value first and the bound parameter second.
 */
using NextDesignerWPF.Converters;
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace NextDesignerWPF.Extentions
{
    public class ConverterBindableBinding : MarkupExtension
    {
        public Binding Binding { get; set; }
        public Binding ConverterParameterBinding { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var multiBinding = new MultiBinding
            {
                Bindings = { Binding, ConverterParameterBinding }
            };

            multiBinding.Converter = new UnitConverter();
            return multiBinding.ProvideValue(serviceProvider);
        }
    }
}
