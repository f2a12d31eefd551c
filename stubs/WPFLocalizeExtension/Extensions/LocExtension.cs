// Stands in for WPFLocalizeExtension's LocExtension: {lex:Loc Key} in XAML, a localized value that follows the culture.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

[assembly: XmlnsDefinition("https://github.com/XAMLMarkupExtensions/WPFLocalizationExtension", "WPFLocalizeExtension.Extensions")]
[assembly: XmlnsDefinition("https://github.com/XAMLMarkupExtensions/WPFLocalizationExtension", "WPFLocalizeExtension.Engine")]
[assembly: XmlnsDefinition("https://github.com/XAMLMarkupExtensions/WPFLocalizationExtension", "WPFLocalizeExtension.Providers")]
[assembly: XmlnsPrefix("https://github.com/XAMLMarkupExtensions/WPFLocalizationExtension", "lex")]

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>
    /// Key takes the forms the provider reads ("Key", "Dictionary:Key", "Assembly:Dictionary:Key").
    /// The target is bound to Value, which is read again whenever LocalizeDictionary changes; a key
    /// without a value shows the key itself.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension, INotifyPropertyChanged
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public object Value => GetLocalizedValue<object>(Key) ?? Key;

        public event PropertyChangedEventHandler PropertyChanged;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A weak subscription: the binding keeps this extension alive, the dictionary does not.
            PropertyChangedEventManager.AddHandler(LocalizeDictionary.Instance, OnDictionaryChanged, string.Empty);
            return new Binding(nameof(Value)) { Source = this, Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
        }

        /// <summary>
        /// The key's value in the culture (the dictionary's when null) cast to T, or default(T).
        /// </summary>
        public static T GetLocalizedValue<T>(string key, CultureInfo culture = null, DependencyObject target = null)
        {
            var dictionary = LocalizeDictionary.Instance;
            return dictionary.GetLocalizedObject(key, target, culture ?? dictionary.Culture, dictionary.DefaultProvider) is T value ? value : default;
        }

        private void OnDictionaryChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
}
