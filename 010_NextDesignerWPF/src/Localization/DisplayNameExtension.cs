/*
 * Turns XAML attribute settings into a display value. In most cases that value is a string key,
 * built from the type name or property name and followed by "_" and DisplayType when DisplayType
 * is set. When DisplayType is "Unit", it returns the Description from the property's
 * DisplayAttribute instead.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Resources;
using System.Windows.Data;
using System.Windows.Markup;

namespace NextDesignerWPF.Localization
{
    public class DisplayNameExtension : MarkupExtension
    {
        #region public properties
        public Type Type { get; set; }
        public string PropertyName { get; set; }
        public string DisplayType { get; set; }
        #endregion

        private BindingBase _binding { get; set; }

        #region ctor
        public DisplayNameExtension()
        {
        }

        public DisplayNameExtension(object property)
        {
        
        }

        /// <summary>
        /// DisplayType stays null here, so ProvideValue adds no suffix and returns just the
        /// property name.
        /// </summary>
        public DisplayNameExtension(string propertyName)
        {
            this.PropertyName = propertyName;
            this.DisplayType = null;
        }

        public DisplayNameExtension(string propertyName, string displayType)
        {
            this.PropertyName = propertyName;
            this.DisplayType = displayType;
        }

        public DisplayNameExtension(Binding property)
        {
            _binding = property;

            var bindingExpression = property.Source;
        }

        public DisplayNameExtension(Binding property, string displayType)
        {
            _binding = property;

            var bindingExpression = property.Source;

            this.DisplayType = displayType;
        }

        public DisplayNameExtension(object property, string displayType)
        {

            this.DisplayType = displayType;
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // When there is no service provider, null is returned and no key is built.
            if (serviceProvider == null)
            {
                return null;
            }

            string key = string.Empty;

            // "Page" uses the name of the whole type, so Type must be set here or this line
            // throws.
            if (PropertyName == "Page")
            {
                key = Type.Name;
            }
            else if (Type != null)
            {
                // The property is looked up by reflection, so a PropertyName that does not exist
                // on Type throws. For example, Type Foo, PropertyName "Width" and DisplayType
                // "Label" give "Width_Label".
                key = Type.GetProperty(PropertyName).Name;
            }
            else
            {
                key = PropertyName;
            }

            if (DisplayType != null)
            {
                key += "_";
                key += DisplayType;
            }


            // The Unit branch does not use the key built above. It needs both Type and the named
            // property, and it returns null when that property has no DisplayAttribute.
            if (DisplayType == "Unit")
            {
                //获取属性上面的所有显示特性
                object[] obj = Type.GetProperty(PropertyName).GetCustomAttributes(typeof(DisplayAttribute), false);
                if (obj.Length > 0)
                {
                    //从显示特性中获取描述
                    DisplayAttribute desc = obj[0] as DisplayAttribute;
                    return desc.Description;
                }
                return null;
            }


            return key;
        }
    }
}
