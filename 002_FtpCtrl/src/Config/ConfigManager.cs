using FtpCtrl.Internal;
using FtpCtrl.Properties;
using FtpCtrl.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace FtpCtrl.Config
{
  /// <summary>Provides simple functions to save and load configurations.</summary>
  public sealed class ConfigManager
  {
    /// <summary>The hash length for the encoded configurations.</summary>
    private const int HLEN = 32; // byte length

    private readonly Version MVER = new(2, 0, 0, 0);

    private byte[] _tok;
    private FileInfo _cfg;
    private XmlDocument _xdoc;

    /// <summary>Singleton pattern: instance handling of the <see cref="ConfigManager"/>.</summary>
    public static ConfigManager Instance { get; private set; }

    /// <summary>Gets the flag whether a new configuration was created (true) or the provided was loaded (false).</summary>
    public bool IsFreshConfig { get; private set; }

    /// <summary>Version number of the loaded configuration file.</summary>
    public Version Version { get; private set; }

    #region ctor

    /// <summary>Initializes a new instance of the <see cref="ConfigManager"/> class.</summary>
    /// <param name="token">The token used for encryption/decryption.</param>
    /// <exception cref="ArgumentNullException"><paramref name="token"/></exception>
    /// <exception cref="XmlException"><paramref name="config"/> has formatting issues.</exception>
    /// <exception cref="IOException">An I/O error occurred while opening the file.</exception>
    /// <exception cref="UnauthorizedAccessException">
    /// <paramref name="config"/> is read-only or is a directory.-or-
    /// The caller does not have the required permission.
    /// </exception>
    private ConfigManager(byte[] token, string config)
    {
      if ((token?.Length ?? -1) <= 0)
        throw ExFactory.ArgumentNull(nameof(token), typeof(byte[]));

      // Set Token
      _tok = token;

      // declare path:
      _cfg = new FileInfo(!string.IsNullOrEmpty(config) ? config : // by param
        Path.Combine(Helper.BasePath, "config.ftp.bin"));           // default

      // Init Config
      Init();
    }

    ~ConfigManager()
    {
      _tok = null;
    }

    /// <summary>Create the singleton instance of the <see cref="ConfigManager"/>.</summary>
    /// <param name="key">The key for encryption.</param>
    /// <param name="iv">The initialization vector for encryption.</param>
    /// <exception cref="ArgumentNullException"><paramref name="key"/>-or-<paramref name="iv"/></exception>
    /// <exception cref="InvalidOperationException">The instance exists already, or the config file can't be loaded with the key.</exception>
    public static void Create(SecureString key, SecureString iv)
    {
      if (Instance != null)
        throw ExFactory.InvalidOperation($"The {typeof(ConfigManager)} can't be re-created!");

      Instance = new ConfigManager(GetToken(key, iv), null);
    }

    #endregion ctor

    #region Public-Section

    /// <summary>Change the access data (credentials/crypto-key).</summary>
    /// <param name="oldKey">The current key for encryption.</param>
    /// <param name="oldIV">The current vector for encryption.</param>
    /// <param name="newKey">The new key for encryption.</param>
    /// <param name="newIV">The new vector for encryption.</param>
    /// <returns>true, when the new access data have been change, false otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="oldKey"/>-or-<paramref name="oldIV"/>-or-<paramref name="newKey"/>-or-<paramref name="newIV"/>
    /// </exception>
    public bool ChangeAccessData(SecureString oldKey, SecureString oldIV, SecureString newKey, SecureString newIV)
    {
      #region Parameter-Validation

      if (oldKey == null)
        throw ExFactory.ArgumentNull(nameof(oldKey), typeof(SecureString));
      if (oldIV == null)
        throw ExFactory.ArgumentNull(nameof(oldIV), typeof(SecureString));
      if (newKey == null)
        throw ExFactory.ArgumentNull(nameof(newKey), typeof(SecureString));
      if (newIV == null)
        throw ExFactory.ArgumentNull(nameof(newIV), typeof(SecureString));

      #endregion Parameter-Validation

      // The old credentials must reproduce the current token exactly; otherwise nothing is changed
      // and false is returned.
      if (GetToken(oldKey, oldIV).SequenceEqual(_tok))
      {
        XmlNodeList servers;
        // Passwords are re-encrypted in a copy so the live document is untouched if a decryption
        // or encryption throws part way through.
        XmlDocument xdoc_old = new();
        using (MemoryStream ms = new())
        {
          _xdoc.Save(ms);
          ms.Position = 0;

          using XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings()
          {
            XmlResolver = null
          });
          xdoc_old.Load(reader);
        }

        // With no servers stored, the token is not replaced and false is returned even though the
        // old credentials matched.
        if ((servers = xdoc_old.SelectNodes("config/servers/server")) != null && servers.Count > 0)
        {
          byte[] tok_new = GetToken(newKey, newIV);

          foreach (XmlNode server in servers)
          {
            XmlNode pwN = server.SelectSingleNode("password");
            if (!string.IsNullOrEmpty(pwN?.InnerText))
            {
              using SecureString pw = DecryptPassword(pwN.InnerText);
              pwN.InnerText = EncryptPassword(tok_new, pw);
            }
            XmlNode ppwN = server.SelectSingleNode("proxy-password");
            if (!string.IsNullOrEmpty(ppwN?.InnerText))
            {
              using SecureString ppw = DecryptPassword(ppwN.InnerText);
              ppwN.InnerText = EncryptPassword(tok_new, ppw);
            }
          }

          // change config access data
          _tok = tok_new;

          // re-init config
          using (MemoryStream ms = new())
          {
            xdoc_old.Save(ms);
            ms.Position = 0;

            // The live document is reloaded from the copy in place so existing references to _xdoc
            // stay valid.
            _xdoc.RemoveAll();
            using XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings()
            {
              XmlResolver = null
            });
            _xdoc.Load(reader);
            xdoc_old.RemoveAll();
          }

          // Save configuration
          Save();

          return true;
        }
      }
      return false;
    }

    /// <summary>Create a new group in the current configuration.</summary>
    /// <returns><see cref="GroupConfig"/> when successful, otherwise null.</returns>
    public GroupConfig CreateGroup(long group, string name)
    {
      // New IDs are one more than the largest parseable existing ID, starting at 1 for an empty
      // section; unparseable IDs are ignored.
      long lID = 0;
      XmlNode xGroups = _xdoc.SelectSingleNode("config/groups");
      if (xGroups != null)
      {
        XmlElement xGroup = _xdoc.CreateElement("group");

        foreach (XmlNode gid in xGroups.SelectNodes("group/@id"))
          if (long.TryParse(gid.InnerText, out long id) && id > lID)
            lID = id;
        lID++;

        GroupConfig item = new(lID, group, name);

        xGroup.SetAttribute("id", lID.ToString(NumberFormatInfo.InvariantInfo));

        // The element must be appended before Update, which only fills children of an element it
        // can find by ID.
        xGroups.AppendChild(xGroup);

        if (Update(item)) return item;

        // If Update fails, the just-added empty element is removed again so no half-built entry
        // remains.
        Delete(item);
      }
      return null;
    }

    /// <summary>Create a new server in the current configuration.</summary>
    /// <returns><see cref="ServerConfig"/> when successful, otherwise null.</returns>
    public ServerConfig CreateServer(long group, string name)
    {
      long lID = 0;
      XmlNode xServers = _xdoc.SelectSingleNode("config/servers");
      if (xServers != null)
      {
        XmlElement xServer = _xdoc.CreateElement("server");

        foreach (XmlNode sid in xServers.SelectNodes("server/@id"))
          if (long.TryParse(sid.InnerText, out long id) && id > lID)
            lID = id;
        lID++;

        ServerConfig item = new(lID, group, name);

        xServer.SetAttribute("id", lID.ToString(NumberFormatInfo.InvariantInfo));

        xServers.AppendChild(xServer);

        if (Update(item)) return item;

        Delete(item);
      }
      return null;
    }

    /// <summary>Delete a <see cref="ConfigItem"/> from the current configuration.</summary>
    /// <param name="item">The item to delete.</param>
    /// <returns>true when successful, o.t.h. false.</returns>
    public bool Delete(ConfigItem item)
    {
      XmlNode xNode;
      // IDs of 0 or below, or a null item, are never deleted.
      if ((item?.ID ?? 0) > 0)
      {
        if (item.Type == CfgType.Group)
        {
          if ((xNode = _xdoc.SelectSingleNode(FormattableString.Invariant($"config/groups/group[@id='{item.ID}']"))) != null)
          {
            // Server
            XmlNode xServers;
            // Servers belonging to the group are removed first, then child groups recursively,
            // then the group element itself.
            if ((xServers = _xdoc.SelectSingleNode("config/servers")) != null)
              foreach (XmlNode x in xServers.SelectNodes(FormattableString.Invariant($"server[group='{item.ID}']")))
                xServers.RemoveChild(x);

            // Item itself - if exists
            if ((xServers = _xdoc.SelectSingleNode("config/groups")) != null)
            {
              // Group
              foreach (GroupConfig x in GetGroups())
                if (x.Group == item.ID)
                  Delete(x);

              xServers.RemoveChild(xNode);
              return true;
            }
          }
        }
        else if (item.Type == CfgType.Server)
        {
          if ((xNode = _xdoc.SelectSingleNode(FormattableString.Invariant($"config/servers/server[@id='{item.ID}']"))) != null)
          {
            _xdoc.SelectSingleNode("config/servers").RemoveChild(xNode);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>Gets the <see cref="GroupConfig"/> from the current configuration.</summary>
    /// <param name="id">The object ID for the <see cref="GroupConfig"/>.</param>
    /// <returns>null, when not found.</returns>
    public GroupConfig GetGroup(long id)
    {
      XmlNode xGroup;
      if ((xGroup = _xdoc.SelectSingleNode(FormattableString.Invariant($"config/groups/group[@id='{id}']"))) != null)
      {
        long groupID;
        if (long.TryParse(xGroup.Attributes.GetNamedItem("id")?.InnerText ?? string.Empty, out groupID))
        {
          string name = xGroup.SelectSingleNode("name")?.InnerText;
          if (name != null)
          {
            long pid;
            // A group is returned only when id, name, parent and expanded all parse; otherwise it
            // is skipped as if absent.
            if (long.TryParse(xGroup.SelectSingleNode("parent")?.InnerText ?? string.Empty, out pid))
            {
              bool expanded;
              if (bool.TryParse(xGroup.SelectSingleNode("expanded")?.InnerText ?? string.Empty, out expanded))
              {
                return new GroupConfig(groupID, pid, name, expanded);
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>Gets all <see cref="GroupConfig"/> from the current configuration.</summary>
    public IEnumerable<GroupConfig> GetGroups()
    {
      GroupConfig cfg;
      XmlNodeList xGroups;
      if ((xGroups = _xdoc.SelectNodes("config/groups/group")) != null)
      {
        foreach (XmlNode xGroup in xGroups)
        {
          long groupID;
          if (long.TryParse(xGroup.Attributes.GetNamedItem("id")?.InnerText ?? string.Empty, out groupID))
          {
            if ((cfg = GetGroup(groupID)) != null)
            {
              yield return cfg;
            }
          }
        }
      }
    }

    /// <summary>Gets the <see cref="ServerConfig"/> from the current configuration.</summary>
    /// <param name="id">The object ID for the <see cref="ServerConfig"/>.</param>
    /// <returns>null, when not found.</returns>
    public ServerConfig GetServer(long id)
    {
      XmlNode xServer;
      if (id > 0 && (xServer = _xdoc.SelectSingleNode(FormattableString.Invariant($"config/servers/server[@id='{id}']"))) != null)
      {
        XmlNode xChild;
        SslMode ssl = default;
        ProxyType pt = default;
        string name = xServer.SelectSingleNode("name")?.InnerText ?? string.Empty;
        string host = xServer.SelectSingleNode("host")?.InnerText ?? string.Empty;
        string account = xServer.SelectSingleNode("account")?.InnerText ?? string.Empty;
        string username = xServer.SelectSingleNode("username")?.InnerText ?? string.Empty;
        string password = xServer.SelectSingleNode("password")?.InnerText ?? string.Empty;
        int port = int.TryParse(xServer.SelectSingleNode("port")?.InnerText ?? string.Empty, out int iport) ? iport : 0;
        long group = long.TryParse(xServer.SelectSingleNode("group")?.InnerText ?? string.Empty, out long igroup) ? igroup : 0;
        // Passive defaults to true and is false only for a value that parses as false; keep-alive
        // defaults to false.
        bool passive = !(bool.TryParse(xServer.SelectSingleNode("passive")?.InnerText ?? string.Empty, out bool b) && !b);
        bool keepalive = bool.TryParse(xServer.SelectSingleNode("keep-alive")?.InnerText ?? string.Empty, out bool on) && on;
        if ((xChild = xServer.SelectSingleNode("ssl")) != null)
        {
          // Enum names are matched case-insensitively against the trimmed text; unknown text
          // leaves the default value.
          foreach (SslMode mode in Enum.GetValues(typeof(SslMode)))
            if (xChild.InnerText.Trim().ToUpperInvariant() == $"{mode}".ToUpperInvariant()) ssl = mode;
        }
        string ahost = xServer.SelectSingleNode("active-host")?.InnerText ?? string.Empty;
        int astart = int.TryParse(xServer.SelectSingleNode("active-port-start")?.InnerText ?? string.Empty, out int istart) ? istart : 0;
        int aend = int.TryParse(xServer.SelectSingleNode("active-port-end")?.InnerText ?? string.Empty, out int iend) ? iend : 0;
        string proxy = xServer.SelectSingleNode("proxy-host")?.InnerText ?? string.Empty;
        string puser = xServer.SelectSingleNode("proxy-username")?.InnerText ?? string.Empty;
        string ppw = xServer.SelectSingleNode("proxy-password")?.InnerText ?? string.Empty;
        int pport = int.TryParse(xServer.SelectSingleNode("proxy-port")?.InnerText ?? string.Empty, out int ipport) ? ipport : 0;
        if ((xChild = xServer.SelectSingleNode("proxy-mode")) != null)
        {
          foreach (ProxyType type in Enum.GetValues(typeof(ProxyType)))
            if (xChild.InnerText.Trim().ToUpperInvariant() == $"{type}".ToUpperInvariant()) pt = type;
        }
        string note = xServer.SelectSingleNode("note")?.InnerText ?? string.Empty;
        return new ServerConfig(id, group, name, host, port, ssl, account, username,
          !string.IsNullOrEmpty(password) ? DecryptPassword(password) : new SecureString(),
          passive, ahost, astart, aend, keepalive,
          proxy, pport, pt, puser, !string.IsNullOrEmpty(ppw) ? DecryptPassword(ppw) : new SecureString(), note);
      }
      return null;
    }

    /// <summary>Gets all <see cref="ServerConfig"/> from the current configuration.</summary>
    public IEnumerable<ServerConfig> GetServers()
    {
      ServerConfig cfg;
      XmlNodeList xServers;
      if ((xServers = _xdoc.SelectNodes("config/servers/server")) != null)
      {
        foreach (XmlNode xServer in xServers)
        {
          long serverID;
          if (long.TryParse(xServer.Attributes.GetNamedItem("id")?.InnerText ?? string.Empty, out serverID))
          {
            if ((cfg = GetServer(serverID)) != null)
            {
              yield return cfg;
            }
          }
        }
      }
    }

    /// <summary>Load a configuration from the path specified in <paramref name="config"/>.</summary>
    /// <param name="key">The key used for encryption/decryption.</param>
    /// <param name="iv">The initialization vector used for encryption/decryption.</param>
    /// <param name="config">The config path.</param>
    /// <returns>true when successful, o.t.h. false.</returns>
    public bool Load(SecureString key, SecureString iv, string config)
    {
      return Load(GetToken(key, iv), config);
    }

    /// <summary>Load a configuration from the path specified in <paramref name="config"/>.</summary>
    /// <param name="token">Token that was used for encryption/decryption.</param>
    /// <param name="config">The config path.</param>
    /// <returns>true when successful, o.t.h. false.</returns>
    private bool Load(byte[] token, string config)
    {
      #region Parameter-Validation

      if ((token?.Length ?? -1) <= 0)
        throw ExFactory.ArgumentNull(nameof(token), typeof(byte[]));

      // An empty path throws instead of falling back to the default file.
      if (string.IsNullOrEmpty(config))
        throw ExFactory.ArgumentNullOrEmpty(nameof(config), typeof(string));

      #endregion Parameter-Validation

      FileInfo cfg = new(config);

      if (cfg.Exists)
      {
        byte[] hash_stored = new byte[HLEN];
        // Check Integrity + decryption
        using (var hash = new HMACSHA256(token))
        using (FileStream fs = cfg.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          // The first 32 bytes of the file are the HMAC of everything after them; a short file or
          // a wrong token fails here and the method returns false without touching the loaded
          // state.
          if (fs.Read(hash_stored, 0, HLEN) == HLEN &&
              hash.ComputeHash(fs).SequenceEqual(hash_stored))
          {
            // The document is replaced only after the integrity check, so a failed load keeps the
            // previous one.
            _xdoc = new XmlDocument() { XmlResolver = null };
            // Set config path
            _cfg = cfg;
            // Set token
            _tok = token;
            // Set stream position at data beginning
            fs.Position = HLEN;
            // Decryption
            using (var aes = Aes.Create())
            {
              // The token is the little-endian bytes of K^10*V*K built from two 32-byte hashes, so
              // it runs to roughly 384 bytes; the file key is its first 32 bytes and the IV its
              // last 16.
              aes.Key = token[..HLEN];
              aes.IV = token[^16..];
              using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
              using (CryptoStream cs = new(fs, decryptor, CryptoStreamMode.Read))
              using (StreamReader sr = new(cs, Helper.UTF8))
              {
                using (XmlReader reader = XmlReader.Create(sr, new XmlReaderSettings() { XmlResolver = null }))
                {
                  _xdoc.Load(reader);
                  IsFreshConfig = false;

                  Version = Version.TryParse(_xdoc.SelectSingleNode("config/@version")?.InnerText, out Version tmp) ? tmp : new Version();
                }
                // Migrate, when required; the file is closed first, as migrating saves over it
                if (Version < MVER)
                {
                  fs.Dispose();
                  Migrate();
                }

                return true; // loaded
              }
            }
          }
        }
      }

      return false; // no config loaded
    }

    /// <summary>Refresh the current configuration by loading it again.</summary>
    public void Refresh()
    {
      Load(_tok, _cfg.FullName);
    }

    /// <summary>Save the encrypted data to the current config path.</summary>
    public void Save()
    {
      // Saving marks the configuration as no longer fresh, whether or not it was created in this
      // session.
      IsFreshConfig = false;
      Save(_cfg);
    }

    /// <summary>Save the encrypted data to the file path specified in <paramref name="config"/>.</summary>
    /// <param name="config">The target path.</param>
    internal void Save(FileInfo config)
    {
      using (var aes = Aes.Create())
      using (var hash = new HMACSHA256(_tok))
      {
        aes.Key = _tok[..HLEN];
        aes.IV = _tok[^16..];
        using (FileStream fs = config.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
          // Save encrypted configuration
          fs.Position = HLEN;
          using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
          using (CryptoStream cs = new(fs, encryptor, CryptoStreamMode.Write, true))
          {
            // Saving the document includes its XML declaration when present; fresh and v1.0
            // configurations get one added.
            _xdoc.Save(cs);
          }

          // Hash configuration after encryption 
          fs.Position = HLEN;
          byte[] data = hash.ComputeHash(fs);

          // Rewrite beginning of stream with hash
          fs.Position = 0;
          fs.Write(data);

          // Refresh config references
          config.Refresh();
        }
      }
    }

    /// <summary>Update a <see cref="ConfigItem"/> in the current configuration.</summary>
    /// <param name="item">The item to update.</param>
    /// <returns>true when successful, o.t.h. false.</returns>
    /// <remarks>
    /// The element of the <paramref name="item"/> has to exist already; missing child values will be created.
    /// </remarks>
    public bool Update(ConfigItem item)
    {
      XmlNode xItem = null;
      Dictionary<string, string> values = null;

      if (item != null && item.ID > 0)
      {
        // GroupConfig
        if (item.Type == CfgType.Group)
        {
          if ((xItem = _xdoc.SelectSingleNode(FormattableString.Invariant($"config/groups/group[@id='{item.ID}']"))) != null)
          {
            if (item is GroupConfig cfg)
              values = new()
              {
                { "parent", cfg.Group.ToString(NumberFormatInfo.InvariantInfo) },
                { "name", cfg.Name },
                { "expanded", $"{cfg.Expanded}" }
              };
          }
        }
        // ServerConfig
        if (item.Type == CfgType.Server)
        {
          if ((xItem = _xdoc.SelectSingleNode(FormattableString.Invariant($"config/servers/server[@id='{item.ID}']"))) != null)
          {
            if (item is ServerConfig cfg)
              values = new()
              {
                { "group", cfg.Group.ToString(NumberFormatInfo.InvariantInfo) },
                { "name", cfg.Name },
                { "host", cfg.Host },
                { "port", cfg.Port.ToString(NumberFormatInfo.InvariantInfo) },
                { "account", cfg.Account },
                { "username", cfg.Username },
                { "password", cfg.Password.Length > 0 ? EncryptPassword(cfg.Password) : string.Empty },
                { "ssl", $"{cfg.Ssl}" },
                { "passive", $"{cfg.Passive}" },
                { "keep-alive", $"{cfg.KeepAlive}" },
                { "active-host", cfg.ActiveIP },
                { "active-port-start", cfg.ActivePortStart.ToString(NumberFormatInfo.InvariantInfo) },
                { "active-port-end", cfg.ActivePortEnd.ToString(NumberFormatInfo.InvariantInfo) },
                { "proxy-host", cfg.ProxyIP },
                { "proxy-port", cfg.ProxyPort.ToString(NumberFormatInfo.InvariantInfo) },
                { "proxy-mode", $"{cfg.ProxyMode}" },
                { "proxy-username", cfg.ProxyUsername },
                { "proxy-password", cfg.ProxyPassword.Length > 0 ? EncryptPassword(cfg.ProxyPassword) : string.Empty },
                { "note", cfg.Note }
              };
          }
        }

        if (xItem != null)
        {
          // A matching element with an item of the wrong class gives no values, so nothing is
          // written and false is returned.
          if ((values?.Count ?? 0) > 0)
          {
            XmlNode node;
            foreach (var pair in values!)
            {
              // Existing children are overwritten, missing ones appended; children not in the list
              // are left as they are.
              if ((node = xItem.SelectSingleNode(pair.Key)) != null)
              {
                node.InnerText = pair.Value;
              }
              else
              {
                XmlElement element = _xdoc.CreateElement(pair.Key);
                element.InnerText = pair.Value;
                xItem.AppendChild(element);
              }
            }
            return true;
          }
        }
      }
      return false;
    }

    #endregion Public-Section

    #region Private-Section

    /// <summary>Change the object IDs in the internal <see cref="XmlDocument"/>.</summary>
    /// <param name="section">The configuration section.</param>
    /// <param name="oldID">The object ID, that should be changed.</param>
    /// <param name="newID">The object ID, that will replace the old object ID.</param>
    private void ChangeID(CfgType section, long oldID, long newID)
    {
      // Only the id attribute changes; references to the old ID in other elements, such as a
      // server's group, are not rewritten.
      if (oldID != newID)
      {
        XmlNode node;
        string xpath = null;

        if (section == CfgType.Group)
          xpath = FormattableString.Invariant($"config/groups/group[@id='{oldID}']");
        else if (section == CfgType.Server)
          xpath = FormattableString.Invariant($"config/servers/server[@id='{oldID}']");

        if (xpath != null && (node = _xdoc.SelectSingleNode(xpath)) != null)
        {
          XmlAttribute id = _xdoc.CreateAttribute("id");
          id.InnerText = newID.ToString(NumberFormatInfo.InvariantInfo);
          node.Attributes.SetNamedItem(id);
        }
      }
    }

    /// <summary>Decrypt the given password.</summary>
    /// <param name="pw">The encrypted password-string.</param>
    /// <returns>A <see cref="SecureString"/> that represents the password.</returns>
    private SecureString DecryptPassword(string pw)
    {
      return DecryptPassword(_tok, pw);
    }

    /// <summary>Decrypt the given password.</summary>
    /// <param name="token">Token that was used for encryption/decryption.</param>
    /// <param name="pw">The encrypted password-string.</param>
    /// <returns>A <see cref="SecureString"/> that represents the password.</returns>
    private SecureString DecryptPassword(byte[] token, string pw)
    {
      if (!string.IsNullOrEmpty(pw))
      {
        byte[] cryptedData = Hex.ToBytes(pw);

        using var sha256 = new HMACSHA256(token);
        // Stored layout is HMAC-SHA256 over the ciphertext (32 bytes) followed by the ciphertext;
        // a value shorter than 32 bytes makes the length negative and throws rather than returning
        // empty.
        if (sha256.ComputeHash(cryptedData, HLEN, cryptedData.Length - HLEN)
          .SequenceEqual(cryptedData[..HLEN])) // integrity + verification
        {
          using var aes = Aes.Create();
          // Passwords use the opposite ends of the token from the file itself: the key is the last
          // 32 bytes and the IV the first 16, so the two encryptions never share a key/IV pair.
          aes.Key = token[^HLEN..];
          aes.IV = token[..16];
          SecureString secure = new();
          // Decryption with PKCS7 padding throws on a malformed ciphertext even after the HMAC
          // matched.
          string res = Helper.UTF8.GetString(aes.DecryptCbc(cryptedData[HLEN..],
            aes.IV, PaddingMode.PKCS7));
          for (int i = 0; i < res.Length; i++)
            secure.AppendChar(res[i]);

          return secure;
        }
      }
      // on any failure, return an empty SecureString
      return new SecureString();
    }

    private static SecureString DecryptPasswordV2(string pw)
    {
      if (!string.IsNullOrEmpty(pw))
      {
        SecureString secure = new();
        using (var rsa = new RSACryptoServiceProvider())
        {
          rsa.FromXmlString(Resources.RSA);
          string res = Helper.UTF8.GetString(rsa.Decrypt(Hex.ToBytes(pw), false));
          for (int i = 0; i < res.Length; i++)
            secure.AppendChar(res[i]);
          secure.MakeReadOnly();
          return secure;
        }
      }
      return new SecureString();
    }

    private static SecureString DecryptPasswordV1(string text)
    {
      if (!string.IsNullOrEmpty(text))
      {
        SecureString ss = new();
        char[] chars = Helper.UTF8.GetString(Convert.FromBase64String(text)).ToCharArray();
        // For an input of 10 chars, position is 5; chars 5..8 are reversed and 0..3 are reversed,
        // leaving chars 4 and 9 in place.
        int position = chars.Length / 2;
        // An input of fewer than two characters makes a count of -1 here and throws.
        Array.Reverse(chars, position, chars.Length - position - 1);
        Array.Reverse(chars, 0, position - 1);
        string tmp = Hex.ToString(new string(chars));
        for (int i = 0; i < tmp.Length; i++)
          ss.AppendChar(tmp[i]);
        ss.MakeReadOnly();
        return ss;
      }
      return new SecureString();
    }

    /// <summary>
    /// Unlike the other decoders, an empty or null input is not checked and reaches
    /// Convert.FromBase64String.
    /// </summary>
    private static SecureString DecryptPasswordV0(string text)
    {
      SecureString ss = new();
      text = Helper.UTF8.GetString(Convert.FromBase64String(text));

      // Subtracts 4, 3, 2, 1 and 0 in turn, shifting every char down by 10 in total, e.g. 'k'
      // becomes 'a'.
      for (int n = 4; n >= 0; n--)
      {
        char[] codes = text.ToCharArray();
        for (int i = 0; i < codes.Length; i++)
          codes[i] = (char)(codes[i] - n);
        text = new string(codes);
      }

      foreach (var ch in text) ss.AppendChar(ch);

      ss.MakeReadOnly();

      return ss;
    }

    /// <summary>Encrypt the given password.</summary>
    /// <param name="pw">The password <see cref="SecureString"/>.</param>
    /// <returns>The encrypted password.</returns>
    private string EncryptPassword(SecureString pw)
    {
      return EncryptPassword(_tok, pw);
    }

    /// <summary>Encrypt the given password.</summary>
    /// <param name="token">Token that shall be used for encryption/decryption.</param>
    /// <param name="pw">The password <see cref="SecureString"/>.</param>
    /// <returns>The encrypted password - HEX string.</returns>
    private string EncryptPassword(byte[] token, SecureString pw)
    {
      if (pw != null)
      {
        using var aes = Aes.Create();
        using var sha256 = new HMACSHA256(token);

        aes.Key = token[^HLEN..];
        aes.IV = token[..16];

        // The IV is fixed by the token, so the same password under the same token always yields
        // the same hex string.
        byte[] cryptedData = aes.EncryptCbc(Helper.UTF8.GetBytes(ToolBox.SecureStringConverter(pw)),
          aes.IV, PaddingMode.PKCS7);
        byte[] signedData = new byte[HLEN + cryptedData.Length];

        sha256.ComputeHash(cryptedData).CopyTo(signedData, 0); // integrity
        cryptedData.CopyTo(signedData, HLEN);

        return Hex.FromBytes(signedData);
      }
      return string.Empty;
    }

    /// <summary>Combines the key and initialization vector (IV) into a token.</summary>
    /// <param name="key">The key that was used for encryption/decryption.</param>
    /// <param name="iv">The initialization vector (IV) that was used for encryption/decryption.</param>
    /// <returns>Token from the key and initialization vector.</returns>
    private static byte[] GetToken(SecureString key, SecureString iv)
    {
      byte[] K, V;

      using SHA256 hash = SHA256.Create();
      K = hash.ComputeHash(Helper.UTF8.GetBytes(ToolBox.SecureStringConverter(key)));
      V = hash.ComputeHash(Helper.UTF8.GetBytes(ToolBox.SecureStringConverter(iv)));

      // T = K^10*V*K
      BigInteger bigK = new(K);
      BigInteger bigV = new(V);
      BigInteger res = BigInteger.Multiply(BigInteger.Multiply(BigInteger.Pow(bigK, 10), bigV), bigK);

      // Return token stream
      return res.ToByteArray();
    }

    /// <summary>Initiates the <see cref="ConfigManager"/>.</summary>
    /// <exception cref="XmlException">
    /// The file pointed by <see cref="_cfg"/> has formatting issues.
    /// </exception>
    private void Init()
    {
      // Refresh is needed because the FileInfo may have been built before the file appeared or
      // changed.
      _cfg.Refresh();
      _xdoc = new XmlDocument() { XmlResolver = null };

      // A plain XML configuration next to the program takes priority over the encrypted one and is
      // deleted once read.
      string path = Path.Combine(Helper.BasePath, "config.ftp.xml");  // unencrypted config file
      XmlNode node;
      if (File.Exists(path))
      {
        IsFreshConfig = false;
        using (FileStream fs = new(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (StreamReader sr = new(fs, Helper.UTF8))
        using (XmlReader reader = XmlReader.Create(sr, new XmlReaderSettings() { XmlResolver = null }))
        {
          _xdoc.Load(reader);
          // Unlike Load, a malformed version attribute throws here instead of falling back to
          // 0.0.0.0.
          Version = ((node = _xdoc.SelectSingleNode("config/@version")) != null) ? Version.Parse(node.InnerText) : new Version();
        }

        // The plain file is removed before migration; a version that is already current is saved
        // encrypted at once.
        File.Delete(path);

        // Migrate, when required
        if (Version < MVER)
          Migrate();
        else
          Save();
      }
      else
      {
        if (_cfg.Exists)
        {
          // Load config; a wrong key must not leave an empty document that a save would write
          // over the file
          if (!Load(_tok, _cfg.FullName))
            throw ExFactory.InvalidOperation($"The {_cfg.FullName} can't be loaded with the provided key!");
        }
        else
        {
          // Create default configuration file
          Version = MVER;
          IsFreshConfig = true;

          _xdoc.AppendChild(_xdoc.CreateXmlDeclaration("1.0", "utf-8", null));

          XmlElement cfg = _xdoc.CreateElement("config");
          cfg.SetAttribute("version", $"{Version}");

          cfg.AppendChild(_xdoc.CreateElement("groups"));
          cfg.AppendChild(_xdoc.CreateElement("servers"));

          _xdoc.AppendChild(cfg);
        }
      }
    }

    /// <summary>Migrate an older to a current configurations.</summary>
    private void Migrate()
    {
      bool migrated = false;
      long lID;
      XmlNode node;
      XmlNodeList nodes;
      ConfigManager mgr = null;

      if (Version == new Version()) // v0.0.0.0 => v2.0.0
      {
        if ((node = _xdoc.SelectSingleNode("Configuration")) != null)
        {
          // The oldest format is rebuilt in a separate manager writing to a side file, then saved
          // over the main path at the end.
          mgr = new ConfigManager(_tok, Path.Combine(_cfg.DirectoryName, "new." + _cfg.Name));
          // Groups
          if ((nodes = node.SelectNodes("GroupConfig/Group")) != null && nodes.Count > 0)
          {
            foreach (XmlNode group in nodes)
            {
              if (long.TryParse(group.SelectSingleNode("@ID")?.InnerText ?? string.Empty, out lID))
              {
                if (!long.TryParse(group.SelectSingleNode("@Group")?.InnerText, out long g))
                  g = 0;
                using GroupConfig instance = mgr.CreateGroup(g, group.SelectSingleNode("@Name")?.InnerText ?? string.Empty);
                // Missing flags default to expanded; any text starting with "true",
                // case-insensitive, counts as true.
                instance.Expanded = group.SelectSingleNode("@Expanded")?.InnerText?.StartsWith("true", StringComparison.OrdinalIgnoreCase) ?? true;
                mgr.Update(instance);
                // The new entry first gets a generated ID and is then renumbered to the stored one
                // so group references keep pointing at the right entry.
                mgr.ChangeID(CfgType.Group, instance.ID, lID);
              }
            }
          }
          // Servers
          if ((nodes = node.SelectNodes("ServerConfig/Server")) != null && nodes.Count > 0)
          {
            foreach (XmlNode server in nodes)
            {
              if (long.TryParse(server.SelectSingleNode("@ID")?.InnerText ?? string.Empty, out lID))
              {
                string enc;
                if (!long.TryParse(server.SelectSingleNode("@Group")?.InnerText, out long g))
                  g = 0;

                using ServerConfig instance = mgr.CreateServer(g,
                  server.SelectSingleNode("Name")?.InnerText ?? string.Empty);
                instance.Host = server.SelectSingleNode("IP")?.InnerText ?? string.Empty;
                // Defaults for missing or unparseable legacy values are port 21, active range 1050
                // to 6550 and proxy port 2121.
                instance.Port = int.TryParse(server.SelectSingleNode("Port")?.InnerText, out int port) ? port : 21;
                instance.Account = server.SelectSingleNode("Account")?.InnerText ?? string.Empty;
                instance.Username = server.SelectSingleNode("Username")?.InnerText ?? string.Empty;
                enc = server.SelectSingleNode("Password")?.InnerText;
                if (!string.IsNullOrEmpty(enc)) // Cautious: Encryption V0
                {
                  instance.Password?.Dispose();
                  instance.Password = DecryptPasswordV0(enc);
                }
                instance.Ssl = (Enum.TryParse(server.SelectSingleNode("Ssl")?.InnerText, true, out SslMode enumSSL) ? enumSSL : SslMode.None);
                instance.Passive = server.SelectSingleNode("Passive")?.InnerText?.StartsWith("true", StringComparison.OrdinalIgnoreCase) ?? true;
                instance.KeepAlive = server.SelectSingleNode("KeepAlive")?.InnerText?.StartsWith("true", StringComparison.OrdinalIgnoreCase) ?? false;
                instance.ActiveIP = server.SelectSingleNode("ActiveIP")?.InnerText ?? "0.0.0.0";
                instance.ActivePortStart = int.TryParse(server.SelectSingleNode("ActivePortStart")?.InnerText, out port) ? port : ServerConfig.DefaultPortRangeStart;
                instance.ActivePortEnd = int.TryParse(server.SelectSingleNode("ActivePortEnd")?.InnerText, out port) ? port : ServerConfig.DefaultPortRangeEnd;
                instance.ProxyIP = server.SelectSingleNode("ProxyIP")?.InnerText ?? "0.0.0.0";
                instance.ProxyPort = int.TryParse(server.SelectSingleNode("ProxyPort")?.InnerText, out port) ? port : 2121;
                instance.ProxyMode = (Enum.TryParse(server.SelectSingleNode("ProxyMode")?.InnerText, true, out ProxyType _proxyMode) ? _proxyMode : ProxyType.None);
                instance.ProxyUsername = server.SelectSingleNode("ProxyUsername")?.InnerText ?? string.Empty;
                enc = server.SelectSingleNode("ProxyPassword")?.InnerText;
                if (!string.IsNullOrEmpty(enc)) // Cautious: Encryption V0
                {
                  instance.ProxyPassword?.Dispose();
                  instance.ProxyPassword = DecryptPasswordV0(enc);
                }
                mgr.Update(instance);
                mgr.ChangeID(CfgType.Server, instance.ID, lID);
              }
            }
          }
          migrated = true;
        }
      }
      else if (Version == new Version(1, 0, 0, 0)) // v1.0.0 => v2.0.0
      {
        if ((node = _xdoc.SelectSingleNode("config")) != null)
        {
          _xdoc.PrependChild(_xdoc.CreateXmlDeclaration("1.0", "utf-8", null));

          // The version attribute is rewritten before saving so the next load does not migrate
          // again.
          node.SelectSingleNode("@version").InnerText = $"{MVER}";

          XmlNodeList servers = node.SelectNodes("servers/server");
          if (servers.Count > 0)
          {
            foreach (XmlNode server in servers)
            {
              XmlNode password = server.SelectSingleNode("password");
              XmlNode proxypw;
              // Every server is expected to have password and proxy-password children in these
              // formats; a missing one throws.
              if (!string.IsNullOrEmpty(password.InnerText))
              {
                using SecureString ss = DecryptPasswordV1(password.InnerText);
                password.InnerText = EncryptPassword(ss);
              }
              proxypw = server.SelectSingleNode("proxy-password");
              if (!string.IsNullOrEmpty(proxypw.InnerText))
              {
                using SecureString ss = DecryptPasswordV1(proxypw.InnerText);
                proxypw.InnerText = EncryptPassword(ss);
              }
            }
          }

          // Save Configuration
          Save();

          migrated = true;
        }
      }
      else if (Version == new Version(1, 0, 1, 0)) // v1.0.1 => v2.0.0
      {
        if ((node = _xdoc.SelectSingleNode("config")) != null)
        {
          node.SelectSingleNode("@version").InnerText = $"{MVER}";

          XmlNodeList servers = node.SelectNodes("servers/server");
          if (servers.Count > 0)
          {
            foreach (XmlNode server in servers)
            {
              XmlNode password = server.SelectSingleNode("password");
              XmlNode proxypw;
              if (!string.IsNullOrEmpty(password.InnerText))
              {
                using SecureString ss = DecryptPasswordV2(password.InnerText);
                password.InnerText = EncryptPassword(ss);
              }
              proxypw = server.SelectSingleNode("proxy-password");
              if (!string.IsNullOrEmpty(proxypw.InnerText))
              {
                using SecureString ss = DecryptPasswordV2(proxypw.InnerText);
                proxypw.InnerText = EncryptPassword(ss);
              }
            }
          }

          // Save Configuration
          Save();

          migrated = true;
        }
      }

      // Refresh
      if (migrated)
      {
        // Save and refresh new config
        mgr?.Save(_cfg);
        // Refresh reloads with the current token, so after migration the document reflects exactly
        // what was written.
        Refresh();
      }
    }

    #endregion Private-Section
  }
}
