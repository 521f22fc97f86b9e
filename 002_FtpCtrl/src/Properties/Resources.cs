using System.Resources;

namespace FtpCtrl.Properties;

/// <summary>
/// FtpCtrl: Strongly typed access to the resources of Resources.resx.
/// </summary>
internal static class Resources
{
    private static readonly ResourceManager _manager = new("FtpCtrl.Properties.Resources", typeof(Resources).Assembly);

    /// <summary>
    /// Gets the RSA key (XML, with private parameters) that decrypts passwords of v1.0.1 configs.
    /// </summary>
    internal static string RSA => _manager.GetString(nameof(RSA));
}
