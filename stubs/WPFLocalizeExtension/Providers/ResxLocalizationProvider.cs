// Stands in for WPFLocalizeExtension's ResxLocalizationProvider and ILocalizationProvider: looks keys up in a named assembly's .resx resources.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public interface ILocalizationProvider
    {
        ObservableCollection<CultureInfo> AvailableCultures { get; }

        object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture);

        event EventHandler ProviderChanged;
    }

    /// <summary>
    /// A key is "Key", "Dictionary:Key" or "Assembly:Dictionary:Key"; the parts left out come from
    /// DefaultAssembly and DefaultDictionary. A dictionary is the .resx whose embedded name ends in
    /// ".Dictionary.resources". AvailableCultures is the neutral culture plus each culture folder
    /// beside the program that holds the default assembly's satellite.
    /// </summary>
    public class ResxLocalizationProvider : DependencyObject, ILocalizationProvider
    {
        private static ResxLocalizationProvider _instance;

        public static ResxLocalizationProvider Instance => _instance ??= new ResxLocalizationProvider();

        /// <summary>
        /// This is registered as a plain property of the provider, not as an attached, inherited
        /// property as in the library, so a value counts only when it is set on this instance.
        /// </summary>
        public static readonly DependencyProperty DefaultAssemblyProperty = DependencyProperty.Register(
            "DefaultAssembly", typeof(string), typeof(ResxLocalizationProvider), new PropertyMetadata(null, DefaultsChanged));

        public static readonly DependencyProperty DefaultDictionaryProperty = DependencyProperty.Register(
            "DefaultDictionary", typeof(string), typeof(ResxLocalizationProvider), new PropertyMetadata(null, DefaultsChanged));

        private readonly Dictionary<string, ResourceManager> _managers = new Dictionary<string, ResourceManager>();
        private string _defaultAssembly, _defaultDictionary;

        public ObservableCollection<CultureInfo> AvailableCultures { get; } = new ObservableCollection<CultureInfo>();

        public event EventHandler ProviderChanged;

        /// <summary>
        /// The target is ignored here. In the library, the target supplies the assembly and
        /// dictionary set on its element when the key leaves them out.
        /// </summary>
        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            if (key == null)
            {
                return null;
            }
            var parts = key.Split(':');
            var manager = GetManager(parts.Length > 2 ? parts[0] : _defaultAssembly, parts.Length > 1 ? parts[parts.Length - 2] : _defaultDictionary);
            return manager?.GetObject(parts[parts.Length - 1], culture ?? CultureInfo.CurrentUICulture);
        }

        private static void DefaultsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var provider = (ResxLocalizationProvider)d;
            // Kept in fields too, so lookups from any thread need not touch the dependency properties.
            provider._defaultAssembly = (string)provider.GetValue(DefaultAssemblyProperty);
            provider._defaultDictionary = (string)provider.GetValue(DefaultDictionaryProperty);
            provider.AvailableCultures.Clear();
            if (provider.GetManager(provider._defaultAssembly, provider._defaultDictionary) != null)
            {
                provider.AvailableCultures.Add(CultureInfo.InvariantCulture);
                foreach (var folder in Directory.GetDirectories(AppContext.BaseDirectory))
                {
                    if (File.Exists(Path.Combine(folder, provider._defaultAssembly + ".resources.dll")))
                    {
                        try
                        {
                            provider.AvailableCultures.Add(CultureInfo.GetCultureInfo(Path.GetFileName(folder)));
                        }
                        catch (CultureNotFoundException)
                        {
                        }
                    }
                }
            }
            provider.ProviderChanged?.Invoke(provider, EventArgs.Empty);
        }

        private ResourceManager GetManager(string assemblyName, string dictionary)
        {
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(dictionary))
            {
                return null;
            }
            lock (_managers)
            {
                var id = assemblyName + ":" + dictionary;
                if (!_managers.TryGetValue(id, out var manager))
                {
                    var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                    try
                    {
                        assembly ??= Assembly.Load(assemblyName);
                    }
                    catch (IOException)
                    {
                    }
                    var resource = assembly?.GetManifestResourceNames().FirstOrDefault(n => n == dictionary + ".resources" || n.EndsWith("." + dictionary + ".resources"));
                    manager = resource == null ? null : new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                    _managers[id] = manager;
                }
                return manager;
            }
        }
    }
}
