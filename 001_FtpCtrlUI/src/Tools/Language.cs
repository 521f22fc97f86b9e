/*
 * Switches the UI language by merging resource dictionaries into the application resources.
 * English is always merged as the base. German is removed, then added again only for a German key,
 * so it ends up after English and its entries win the lookup. AutoLoad uses the current thread's
 * UI culture.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace FtpCtrlUI.Tools
{
    public static class Language
    {
        private static readonly ResourceDictionary enEN;
        private static readonly ResourceDictionary deDE;

        static Language()
        {
            // Loaded once; the same instances are reused so the Contains checks match by
            // reference.
            enEN = new ResourceDictionary { Source = new Uri("pack://application:,,,/FtpCtrlUI;component/Language/en-EN.xaml") };
            deDE = new ResourceDictionary() { Source = new Uri("pack://application:,,,/FtpCtrlUI;component/Language/de-DE.xaml") };
        }

        public static void AutoLoad()
        {
            Set(Thread.CurrentThread.CurrentUICulture.Name);
        }

        public static void Set(String langkey)
        {
            Add(enEN);
            Clean(deDE);

            // The pattern is not anchored and ignores case, so "de-DE" and "DE-AT" match anywhere
            // in the key, while "en-US" does not.
            if (Regex.IsMatch(langkey, "de-.*", RegexOptions.IgnoreCase))
            {
                Add(deDE);
            }

            SharedUI.Tools.Language.Set(langkey);
        }

        private static void Add(ResourceDictionary res)
        {
            if (!Application.Current.Resources.MergedDictionaries.Contains(res))
            {
                Application.Current.Resources.MergedDictionaries.Add(res);
            }
        }

        private static void Clean(ResourceDictionary res)
        {
            if (Application.Current.Resources.MergedDictionaries.Contains(res))
            {
                Application.Current.Resources.MergedDictionaries.Remove(res);
            }
        }
    }
}
