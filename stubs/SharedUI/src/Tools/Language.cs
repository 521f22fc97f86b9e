// Stand-in for the missing SharedUI UI helper library: switches its own texts.
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace SharedUI.Tools
{
    /// <summary>
    /// Merges SharedUI's text dictionaries (Language/*.xaml) into the application resources.
    /// </summary>
    public static class Language
    {
        private static ResourceDictionary enEN;
        private static ResourceDictionary deDE;

        /// <summary>
        /// English is merged as the base; for "de-" cultures German is merged after it, so German
        /// texts win and missing ones fall back to English. Without a running application nothing
        /// happens.
        /// </summary>
        /// <param name="langkey">A culture name such as "de-DE".</param>
        public static void Set(String langkey)
        {
            if (Application.Current is null)
                return;

            enEN ??= new ResourceDictionary { Source = new Uri("pack://application:,,,/SharedUI;component/Language/en-EN.xaml") };
            deDE ??= new ResourceDictionary { Source = new Uri("pack://application:,,,/SharedUI;component/Language/de-DE.xaml") };

            var merged = Application.Current.Resources.MergedDictionaries;
            if (!merged.Contains(enEN))
                merged.Add(enEN);
            merged.Remove(deDE);

            if (Regex.IsMatch(langkey ?? String.Empty, "^de-", RegexOptions.IgnoreCase))
                merged.Add(deDE);
        }
    }
}
