// Stands in for WPFLocalizeExtension's LocalizeDictionary: the current UI culture, the cultures on offer and the key lookup.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// MergedAvailableCultures starts with the neutral culture and takes in every culture the
    /// default provider offers. PropertyChanged tells of a new Culture or a provider that now reads
    /// other resources; LocExtension values follow it.
    /// </summary>
    public class LocalizeDictionary : DependencyObject, INotifyPropertyChanged
    {
        private static LocalizeDictionary _instance;
        private CultureInfo _culture = CultureInfo.CurrentUICulture;
        private ILocalizationProvider _defaultProvider;

        private LocalizeDictionary()
        {
            MergedAvailableCultures = new ObservableCollection<CultureInfo> { CultureInfo.InvariantCulture };
            DefaultProvider = ResxLocalizationProvider.Instance;
        }

        public static LocalizeDictionary Instance => _instance ??= new LocalizeDictionary();

        public static CultureInfo CurrentCulture => Instance.Culture;

        public ObservableCollection<CultureInfo> MergedAvailableCultures { get; }

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value ?? CultureInfo.InvariantCulture;
                OnPropertyChanged(nameof(Culture));
            }
        }

        public ILocalizationProvider DefaultProvider
        {
            get => _defaultProvider;
            set
            {
                if (_defaultProvider != null)
                {
                    _defaultProvider.ProviderChanged -= OnProviderChanged;
                }
                _defaultProvider = value;
                if (value != null)
                {
                    value.ProviderChanged += OnProviderChanged;
                }
                OnProviderChanged(value, null);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The key's value for the culture from the provider (the default one when null), or null
        /// where the key or its resources are missing.
        /// </summary>
        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture, ILocalizationProvider provider)
        {
            return (provider ?? DefaultProvider)?.GetLocalizedObject(key, target, culture ?? Culture);
        }

        private void OnProviderChanged(object sender, System.EventArgs e)
        {
            if (_defaultProvider != null)
            {
                foreach (var culture in _defaultProvider.AvailableCultures)
                {
                    if (!MergedAvailableCultures.Contains(culture))
                    {
                        MergedAvailableCultures.Add(culture);
                    }
                }
            }
            OnPropertyChanged(nameof(DefaultProvider));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
