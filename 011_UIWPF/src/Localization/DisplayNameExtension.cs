/*
 * XAML markup extension that yields the text key for a label, or, when DisplayType is "Unit", the
 * Description of a property's DisplayAttribute. ProvideValue reads only Type, PropertyName and
 * DisplayType. It picks a base key from them and appends "_" plus DisplayType when one is set. It
 * returns null when no service provider is given.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;

namespace UI_WPF.Localization
{
    public class DisplayNameExtension : MarkupExtension
    {
        public Type Type { get; set; }
        public string PropertyName { get; set; }
        public string DisplayType { get; set; }
        private BindingBase _binding { get; set; }

        public DisplayNameExtension() : base() { }
        public DisplayNameExtension(object property) : base()
        {
        }
        public DisplayNameExtension(string propertyName) : base()
        {
            PropertyName = propertyName;
            DisplayType = null;
        }
        public DisplayNameExtension(string propertyName, string displayType) : base()
        {
            PropertyName = propertyName;
            DisplayType = displayType;
        }
        public DisplayNameExtension(Binding property) : base()
        {
            _binding = property;
            var test = property.Source;
        }
        public DisplayNameExtension(Binding property, string displayType) : base()
        {
            _binding = property;
            var test = property.Source;
            DisplayType = displayType;
        }
        public DisplayNameExtension(object property, string displayType) : base()
        {
            DisplayType = displayType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                return null;
            }
            string key = string.Empty;

            // "Page" names the type itself and needs Type set. Otherwise a set Type requires
            // PropertyName to be one of its public properties, or GetProperty returns null and
            // .Name throws.
            if (PropertyName == "Page")
            {
                key = Type.Name;
            }
            else if (Type != null)
            {
                key = Type.GetProperty(PropertyName).Name;
            }
            else
            {
                key = PropertyName;
            }

            // For PropertyName "Speed" and DisplayType "Label", the key becomes "Speed_Label".
            if (DisplayType != null)
            {
                key = key + "_";
                key = key + DisplayType;
            }

            // The Unit case discards the key, needs Type set, and returns null when the property
            // has no DisplayAttribute.
            if (DisplayType == "Unit")
            {
                Object[] attributes = Type.GetProperty(PropertyName).GetCustomAttributes(typeof(DisplayAttribute), false);
                if (attributes.Length > 0) 
                {
                    DisplayAttribute me = (DisplayAttribute)attributes[0];
                    return me.Description;
                } else
                    return null;
            }

            return key;
        }
    }
}
