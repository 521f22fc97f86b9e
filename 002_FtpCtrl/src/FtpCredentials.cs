using System.Security;
using FtpCtrl.Tools;

namespace FtpCtrl;

/// <summary>
/// Login credentials for Ftp Server.
/// </summary>
public class FtpCredentials
{
    /// <summary>
    /// Creates an <see cref="FtpCredentials"/> object with default data for an anonymous session 
    /// (Username: "anonymous" / Password: "anonymous" / Account: "noaccount").
    /// </summary>
    public FtpCredentials()
    {
        // Anonymous defaults apply only to the parameterless constructor; the other constructors
        // leave Account null unless one is given.
        Account = "noaccount";
        Username = "anonymous";
        Password = "anonymous";
    }

    /// <summary>
    /// Creates an <see cref="FtpCredentials"/> object with specified username and password.
    /// </summary>
    /// <param name="username">The username to login with.</param>
    /// <param name="password">The password to login with.</param>
    public FtpCredentials(string username, string password)
    {
        Username = username;
        // Goes through the Password setter, so the text is stored as a read-only SecureString and
        // null or empty becomes null.
        Password = password;
    }

    /// <summary>
    /// Creates an <see cref="FtpCredentials"/> object with specified username, password and account info.
    /// </summary>
    /// <param name="username">The username to login with.</param>
    /// <param name="password">The password to login with.</param>
    /// <param name="account">The account to use.</param>
    public FtpCredentials(string username, string password, string account)
    {
        Account = account;
        Username = username;
        Password = password;
    }

    /// <summary>
    /// Creates an <see cref="FtpCredentials"/> object with specified username and 
    /// <see cref="SecureString"/> password.
    /// </summary>
    /// <param name="username">The username to login with.</param>
    /// <param name="password">The <see cref="SecureString"/> password to login with.</param>
    public FtpCredentials(string username, SecureString password)
    {
        Username = username;
        // The caller's SecureString is kept by reference, not copied.
        SecurePassword = password;
    }

    /// <summary>
    /// Creates an <see cref="FtpCredentials"/> object with specified username, 
    /// <see cref="SecureString"/> password and account info.
    /// </summary>
    /// <param name="username">The username to login with.</param>
    /// <param name="password">The <see cref="SecureString"/> password to login with.</param>
    /// <param name="account">The account to use.</param>
    public FtpCredentials(string username, SecureString password, string account)
    {
        Account = account;
        Username = username;
        SecurePassword = password;
    }

    /// <summary>
    /// Gets or sets the account to use with Ftp.
    /// </summary>
    public string Account { get; set; }

    /// <summary>
    /// Gets or sets the password to login with.
    /// </summary>
    public string Password
    {
        // Each read decodes the SecureString into a new plain managed string that stays in memory;
        // returns null when no secure password is set.
        get => ToolBox.SecureStringConverter(SecurePassword);
        // Assigning replaces the SecureString without disposing the previous one.
        set => SecurePassword = ToolBox.SecureStringConverter(value);
    }

    /// <summary>
    /// Gets or sets the username to login with.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="SecureString"/> based password to login with.
    /// </summary>
    public SecureString SecurePassword { get; set; }
}
