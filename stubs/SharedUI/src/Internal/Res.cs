// Stand-in for the missing SharedUI UI helper library: lookup of its own texts.
using System;
using System.Windows;

namespace SharedUI.Internal
{
    /// <summary>
    /// Reads the texts that Tools.Language merges into the application resources.
    /// </summary>
    internal static class Res
    {
        /// <summary>
        /// Returns the text of the key "sharedui_" + res (lower case); an unknown key, or no
        /// running application, gives the key itself.
        /// </summary>
        public static string GetString(string res)
        {
            string key = ("sharedui_" + res).ToLowerInvariant();
            return Application.Current?.TryFindResource(key) is string text ? text : key;
        }
    }
}
