/*
 * Picks WPF data templates for dictionary entries and wraps each entry's value so that edits keep
 * the type it started with. DictionaryItem records the runtime type of the first non-null value it
 * gets in its constructor. Every later Value assignment goes through SetValue, which converts the
 * input to that type and falls back to the previous value when conversion fails or yields a
 * different type. DataTempletSelector chooses the Interval1D, bool or string template from that
 * recorded type and the current value. FieldTemplateSelector instead inspects KeyValuePair items
 * and looks up templates by resource key from the container.
 */
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    public class DataTempletSelector : DataTemplateSelector
    {

        public DataTemplate StringTemplate { get; set; }

        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate Interval1DTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DictionaryItem di)
            {
                // The recorded original type decides the Interval1D case; any other value that is
                // not a bool, numbers included, gets the string template.
                if (di._originalType == typeof(Interval1D))
                    return Interval1DTemplate;
                if (di.Value is bool)
                {
                    return BoolTemplate;
                }
                else
                {
                    return StringTemplate;
                }
            }

            // Items that are not DictionaryItem get whatever the base selector returns.
            return base.SelectTemplate(item, container);
        }
    }

    public class DictionaryItem : INotifyPropertyChanged
    {
        private string _key;
        private object _value;
        /// <summary>
        /// Set only from the first non-null value passed to the constructor; conversion and
        /// validation both compare against it.
        /// </summary>
        public Type _originalType;

        public string Key
        {
            get => _key;
            set
            {
                if (_key != value)
                {
                    _key = value;
                    OnPropertyChanged(nameof(Key));
                }
            }
        }

        public object Value
        {
            get => _value;
            set
            {
                // This is reference inequality on object, so a newly boxed number with the same
                // value still passes and is reconverted.
                if (_value != value)
                {
                    // Stores the converted result, not the raw input; when SetValue falls back to
                    // the old value, PropertyChanged still fires.
                    _value = SetValue(value);
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With a null value only the key is set: the original type stays null, and any later
        /// Value assignment keeps the old value.
        /// </summary>
        public DictionaryItem(string key, object value)
        {
            Key = key;
            if(value!=null)
            {
                this._originalType = value.GetType();
                Value = value;
            }
        }
        /// <summary>
        /// Converts first and then checks the exact type, and either step can hand back the current
        /// _value. For example, with an original type of int, "12" becomes 12, while "abc" makes
        /// Convert.ToInt32 throw and the old value is kept.
        /// </summary>
        public object SetValue(object value)
        {
            var val = ConvertToOriginalType(value);
            var simpleValidated = SimpleValidation(val);
            return simpleValidated;
        }
        private object ConvertToOriginalType(object value)
        {
            
            try
            {
                // A null original type and an unsupported type both throw here and are caught
                // below, so the stored value never changes for them.
                if(_originalType==null)
                    throw new Exception("Unknown underlying type");
                else if(_originalType == typeof(double))
                    return Convert.ToDouble(value);
                else if(_originalType == typeof(int))
                    return Convert.ToInt32(value);
                else if(_originalType == typeof(long))
                    return Convert.ToInt64(value);
                else if(_originalType == typeof(string))
                    return (string)value;
                else if(_originalType == typeof(bool))
                    return Convert.ToBoolean(value);
                else if (_originalType == typeof(Interval1D))
                    return (Interval1D)value;
                throw new Exception("Not implemented data type " + _originalType);
            }
            catch (Exception ex)
            {
                var message =ex.Message;
                // Every failure, including a bad cast to string or Interval1D, returns the current
                // value instead of the input.
                return _value;
            }
        }
        private object SimpleValidation(object value)
        {
            if (value != null)
            {
                Type valueType = value.GetType();
                // Requires an exact type match; a null result, such as a null string input, also
                // returns the current value.
                if (_originalType == valueType)
                    return value;
            }
            return _value;
        }

        public static Dictionary<string, object> ToDictionary(List<DictionaryItem> items)
        {
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
            foreach (DictionaryItem item in items)
            {
                // Add throws on a duplicate key.
                keyValuePairs.Add(item.Key, item.Value);
            }
            return keyValuePairs;
        }
    }
    public class FieldTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // This is an unboxing cast, so any item that is not a KeyValuePair<string, object>
            // makes it throw.
            var kv = (KeyValuePair<string, object>)item;
            // Doubles are checked before the key, so a double stored under a key containing
            // "password" still gets DoubleTemplate. The key match ignores case through ToLower.
            if ((kv.Value is double)) return ((FrameworkElement)container).FindResource("DoubleTemplate") as DataTemplate;
            if ((kv.Key.ToLower().Contains("password"))) return ((FrameworkElement)container).FindResource("PasswordTemplate") as DataTemplate;
            return ((FrameworkElement)container).FindResource("TextTemplate") as DataTemplate;
        }
    }
}
