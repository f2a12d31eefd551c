/*
 * Exposes WPFLocalizeExtension's shared LocalizeDictionary as the application's localization
 * service. It chooses the resource assembly and dictionary, gets and sets the current culture,
 * lists the available cultures and picks one from the system culture. The constructor drops the
 * first entry of MergedAvailableCultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;
using ILocalizationService = Connector.Interfaces.ILocalizationService;

namespace UI_WPF.Services
{
    public class LocalizationServiceWPF : ILocalizationService
    {
        public LocalizationServiceWPF()
        {
            CultureInfo temp = LocalizeDictionary.Instance.MergedAvailableCultures.FirstOrDefault();
            LocalizeDictionary.Instance.MergedAvailableCultures.Remove(temp);
        }

        public void SetAssembly(string assemblyName, string resourceName)
        {
            // ResxLocalizationProvider's values are set with SetValue through the dictionary's
            // Dispatcher, and Invoke waits until they are applied.
            LocalizeDictionary.Instance.Dispatcher.Invoke(delegate ()
            {
                ResxLocalizationProvider.Instance.SetValue(ResxLocalizationProvider.DefaultAssemblyProperty, assemblyName);
                ResxLocalizationProvider.Instance.SetValue(ResxLocalizationProvider.DefaultDictionaryProperty, resourceName);
            });
        }


        public CultureInfo CurrentLanguage
        {
            get => LocalizeDictionary.Instance.Culture;
            set
            {
                // CultureInfo does not overload !=, so this compares references; a new CultureInfo
                // with the same name still counts as a change and raises LanguageChanged.
                if (LocalizeDictionary.Instance.Culture != value)
                {
                    LocalizeDictionary.Instance.Culture = value;
                    LanguageChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler LanguageChanged;
        public List<CultureInfo> GetAvailableLanguages()
        {
            return LocalizeDictionary.Instance.DefaultProvider.AvailableCultures.ToList();
        }
        public void SetToSystemCulture()
        {
            // CurrentCulture is the thread's formatting culture, not CurrentUICulture.
            CultureInfo systemCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var availableCulture = GetAvailableLanguages();
            //check if the currentcullture (system culture) is available in our project
            if (availableCulture.Any(x => x.Equals(systemCulture)))
            {
                CurrentLanguage = systemCulture;
            }
            else
            {
                //if not available, we use an en-US culture if there is one, otherwise the invariant culture
                var genericSystemCulture = availableCulture.Where(x => x.Name.Contains("en-US"));

                // Example: a system culture of de-AT with [de-DE, en-US] available matches nothing
                // exactly, so en-US is chosen. Contains also accepts names that merely include
                // "en-US".
                if (genericSystemCulture.Count() != 0)
                {
                    CurrentLanguage = genericSystemCulture.First();
                }
                else
                {
                    CurrentLanguage = CultureInfo.InvariantCulture;
                }
            }
        }
    }
}
