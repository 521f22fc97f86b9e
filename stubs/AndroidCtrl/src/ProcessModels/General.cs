// Stand-in for the Android device control library (AndroidCtrl): general process helpers. Works for
// real.
using System.ComponentModel;
using System.Diagnostics;

namespace AndroidCtrl.ProcessModels;

/// <summary>
/// General process helpers.
/// </summary>
public static class General
{
    /// <summary>
    /// Opens a web address in the default browser.
    /// </summary>
    /// <param name="url">The address.</param>
    /// <returns>True if the browser was started.</returns>
    public static bool OpenInBrowser(string url)
    {
        try
        {
            using (Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }))
                return true;
        }
        catch (Win32Exception)
        {
            return false;
        }
    }
}
