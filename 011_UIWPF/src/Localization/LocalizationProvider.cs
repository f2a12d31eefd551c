/*
 * Wraps WPFLocalizeExtension lookups, building the key "AssemblyName:Resources:key" from the
 * assembly that called the method.
 */
using System.Reflection;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

namespace UI_WPF.Localization
{
    public class LocalizationProvider
    {
        public LocalizationProvider()
        {
            var test = LocExtension.GetLocalizedValue<string>(Assembly.GetCallingAssembly().GetName().Name + ":Resources:", null, null);
        }

        public T GetLocalizedValue<T>(string key)
        {
            // GetCallingAssembly names the caller's assembly, so the same key can resolve against
            // different resources depending on where it is called from.
            return LocExtension.GetLocalizedValue<T>(Assembly.GetCallingAssembly().GetName().Name + ":Resources:" + key, null, null);
        }

    }
}
