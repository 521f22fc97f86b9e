/*
 * Switches the application's localized strings. English resources are always merged, German ones
 * are merged on top when the culture name contains "de-", and the key is then passed to the shared
 * UI library.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace AndroidCtrlUI.Tools
{
	public static class Language
	{
		private static readonly ResourceDictionary deDE = new ResourceDictionary()
		{
			Source = new Uri("pack://application:,,,/AndroidCtrlUI;component/Language/de-DE.xaml")
		};
		private static readonly ResourceDictionary enEN = new ResourceDictionary()
		{
			Source = new Uri("pack://application:,,,/AndroidCtrlUI;component/Language/en-EN.xaml")
		};

		public static void AutoLoad()
		{
			Set(Thread.CurrentThread.CurrentUICulture.Name);
		}
		public static void Set(String langkey)
		{
			// WPF searches merged dictionaries from last to first, so German entries added after
			// English override them while English fills any missing key. For example, "en-US"
			// leaves only English merged.
			Add(enEN);
			Clean(deDE);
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
