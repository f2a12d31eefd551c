/*
 * Holds the interface language as a CultureInfo. It also offers a change event, the list of
 * languages on offer and a reset to the system culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Connector.Interfaces
{
    /// <summary>
    /// Language of the user interface.
    /// </summary>
    public interface ILocalizationService
    {
        CultureInfo CurrentLanguage { get; set; }
        event EventHandler LanguageChanged;
        void SetAssembly(string assemblyName, string resourceName);
        List<CultureInfo> GetAvailableLanguages();
        void SetToSystemCulture();
    }
}
