/*
 * Edits one server config at a time for the server manager. Edit saves the config shown before,
 * then loads the selected tree item's ServerConfig into _cache; the bound properties read and
 * write that object, and Refresh tells the UI to reread them all. The password boxes are captured
 * from their Loaded events, and a placeholder text marks a box as unchanged, so SetPasswords
 * copies only new input into the config. Save hands the cache to ConfigManager.Update. IConnect
 * applies typed passwords, registers and connects a client, then asks the owner model to save and
 * close.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.Config;
using FtpCtrl.Internal;
using SharedUI.XTools;

namespace FtpCtrlUI.ServerManager.Models
{
    public sealed class ServerView : INotify
    {
        /// <summary>
        /// Both boxes are set to this text to mean no new input, so typing exactly this text also
        /// keeps the stored password.
        /// </summary>
        private const String PasswordPlaceholder = "---FtpCtrlUI---";
        /// <summary>
        /// Backs CanEdit, which is true only while _cache holds a server config.
        /// </summary>
        private Boolean _canEdit;
        private ICommand _iPassive;
        private ICommand _iConnect;
        private ICommand _iPasswordLoaded;
        private ICommand _iProxyPasswordLoaded;
        /// <summary>
        /// Null until IPasswordLoaded and IProxyPasswordLoaded capture the boxes; until then the
        /// password steps skip them.
        /// </summary>
        private PasswordBox _passwordBox;
        private PasswordBox _proxyPasswordBox;
        /// <summary>
        /// The config under edit; null when a group or nothing is selected, and then the getters
        /// return null or defaults.
        /// </summary>
        private ServerConfig _cache;
        /// <summary>
        /// The tree item last passed to Edit.
        /// </summary>
        private TreeViewItem _treeItem;
        /// <summary>
        /// Owner model, used by IConnect for the explorer registration and the save-and-close
        /// command.
        /// </summary>
        private readonly ServerManagerModel _baseModel;

        public ServerView(ServerManagerModel baseModel)
        {
            this._baseModel = baseModel;
        }

        /// <summary>
        /// Set only by Edit; it notifies only on a real change.
        /// </summary>
        public Boolean CanEdit
        {
            get
            {
                return this._canEdit;
            }
            private set
            {
                if (this._canEdit != value)
                {
                    this._canEdit = value;

                    this.OnPropertyChanged("CanEdit");
                }
            }
        }

        /// <summary>
        /// The setters below write straight into _cache, so ConfigManager is handed the changes
        /// only by a later Save. Each raises a notification only when the value differs.
        /// </summary>
        public String Account
        {
            get
            {
                return this._cache?.Account;
            }

            set
            {
                if (this._cache.Account != value)
                {
                    this._cache.Account = value;

                    this.OnPropertyChanged("Account");
                }
            }
        }

        public String Host
        {
            get
            {
                return this._cache?.Host;
            }

            set
            {
                if (this._cache.Host != value)
                {
                    this._cache.Host = value;

                    this.OnPropertyChanged("Host");
                }
            }
        }

        public String Name
        {
            get
            {
                return this._cache?.Name;
            }

            set
            {
                if (this._cache.Name != value)
                {
                    this._cache.Name = value;

                    this.OnPropertyChanged("Name");
                }
            }
        }

        public String Note
        {
            get
            {
                return this._cache?.Note;
            }

            set
            {
                if (this._cache.Note != value)
                {
                    this._cache.Note = value;

                    this.OnPropertyChanged("Note");
                }
            }
        }

        /// <summary>
        /// Exposed as text for binding; the comparison uses the invariant text, so "021" against a
        /// stored 21 counts as a change and stores 21 again. Text that does not parse, such as
        /// "abc", stores 21.
        /// </summary>
        public String Port
        {
            get
            {
                return this._cache?.Port.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                if (this._cache.Port.ToString(CultureInfo.InvariantCulture) != value)
                {
                    this._cache.Port = Int32.TryParse(value, out Int32 port) ? port : 21;

                    this.OnPropertyChanged("Port");
                }
            }
        }

        public SslMode Ssl
        {
            get
            {
                return this._cache?.Ssl ?? SslMode.None;
            }

            set
            {
                if (this._cache.Ssl != value)
                {
                    this._cache.Ssl = value;

                    this.OnPropertyChanged("Ssl");
                }
            }
        }

        public String Username
        {
            get
            {
                return this._cache?.Username;
            }

            set
            {
                if (this._cache.Username != value)
                {
                    this._cache.Username = value;

                    this.OnPropertyChanged("Username");
                }
            }
        }

        /// <summary>
        /// No setter; the value is changed through IPassive.
        /// </summary>
        public Boolean Passive
        {
            get
            {
                return this._cache?.Passive ?? false;
            }
        }

        /// <summary>
        /// The parameter is compared case-insensitively with Boolean.TrueString and FalseString:
        /// "true" turns passive mode on, "FALSE" turns it off, and empty or any other text does
        /// nothing.
        /// </summary>
        public ICommand IPassive
        {
            get
            {
                return this._iPassive ?? (this._iPassive = new UICommand<String>((String p) =>
                {
                    if (!String.IsNullOrEmpty(p))
                    {
                        if (p.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        {
                            this._cache.Passive = true;
                            this.OnPropertyChanged("Passive");
                        }
                        else if (p.ToUpperInvariant() == bool.FalseString.ToUpperInvariant())
                        {
                            this._cache.Passive = false;
                            this.OnPropertyChanged("Passive");
                        }
                    }
                }));
            }
        }

        public String ActiveIP
        {
            get
            {
                return this._cache?.ActiveIP;
            }

            set
            {
                if (this._cache.ActiveIP != value)
                {
                    this._cache.ActiveIP = value;

                    this.OnPropertyChanged("ActiveIP");
                }
            }
        }

        /// <summary>
        /// Text that does not parse stores ServerConfig.DefaultPortRangeStart; PortEnd works the
        /// same way with DefaultPortRangeEnd.
        /// </summary>
        public String PortStart
        {
            get
            {
                return this._cache?.ActivePortStart.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                if (this._cache.ActivePortStart.ToString(CultureInfo.InvariantCulture) != value)
                {
                    this._cache.ActivePortStart = Int32.TryParse(value, out Int32 port) ? port : ServerConfig.DefaultPortRangeStart;

                    this.OnPropertyChanged("PortStart");
                }
            }
        }

        public String PortEnd
        {
            get
            {
                return this._cache?.ActivePortEnd.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                if (this._cache.ActivePortEnd.ToString(CultureInfo.InvariantCulture) != value)
                {
                    this._cache.ActivePortEnd = Int32.TryParse(value, out Int32 port) ? port : ServerConfig.DefaultPortRangeEnd;

                    this.OnPropertyChanged("PortEnd");
                }
            }
        }

        public Boolean KeepAlive
        {
            get
            {
                return this._cache?.KeepAlive ?? false;
            }

            set
            {
                if (this._cache.KeepAlive != value)
                {
                    this._cache.KeepAlive = value;

                    this.OnPropertyChanged("KeepAlive");
                }
            }
        }

        public String ProxyIP
        {
            get
            {
                return this._cache?.ProxyIP;
            }

            set
            {
                if (this._cache.ProxyIP != value)
                {
                    this._cache.ProxyIP = value;

                    this.OnPropertyChanged("ProxyIP");
                }
            }
        }

        /// <summary>
        /// Text that does not parse stores 21, as in Port.
        /// </summary>
        public String ProxyPort
        {
            get
            {
                return this._cache?.ProxyPort.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                if (this._cache.ProxyPort.ToString(CultureInfo.InvariantCulture) != value)
                {
                    this._cache.ProxyPort = Int32.TryParse(value, out Int32 port) ? port : 21;

                    this.OnPropertyChanged("ProxyPort");
                }
            }
        }

        public ProxyType ProxyMode
        {
            get
            {
                return this._cache?.ProxyMode ?? ProxyType.None;
            }

            set
            {
                if (this._cache.ProxyMode != value)
                {
                    this._cache.ProxyMode = value;

                    this.OnPropertyChanged("ProxyMode");
                }
            }
        }

        public String ProxyUsername
        {
            get
            {
                return this._cache?.ProxyUsername;
            }

            set
            {
                if (this._cache.ProxyUsername != value)
                {
                    this._cache.ProxyUsername = value;

                    this.OnPropertyChanged("ProxyUsername");
                }
            }
        }

        /// <summary>
        /// Raises a change for every bound config property so that a swapped _cache shows up.
        /// CanEdit is left out because its own setter notifies.
        /// </summary>
        public void Refresh()
        {
            this.OnPropertyChanged("Account");
            this.OnPropertyChanged("Host");
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("Note");
            this.OnPropertyChanged("Port");
            this.OnPropertyChanged("Ssl");
            this.OnPropertyChanged("Username");

            this.OnPropertyChanged("Passive");
            this.OnPropertyChanged("ActiveIP");
            this.OnPropertyChanged("PortStart");
            this.OnPropertyChanged("PortEnd");
            this.OnPropertyChanged("KeepAlive");

            this.OnPropertyChanged("ProxyIP");
            this.OnPropertyChanged("ProxyPort");
            this.OnPropertyChanged("ProxyMode");
            this.OnPropertyChanged("ProxyUsername");
        }

        /// <summary>
        /// Loads the selected tree item into the editor; a group, or null, leaves nothing to edit.
        /// The edits of the server shown before go into ConfigManager first, so Save writes them
        /// too. Both password boxes get PasswordPlaceholder, so the stored passwords stay unless
        /// the user types new ones.
        /// </summary>
        public void Edit(TreeViewItem item)
        {
            // Must run before the swap: the boxes are reset below, so typed passwords not yet
            // saved would otherwise be lost.
            this.Save();
            this._treeItem = item;
            // The as cast yields null for group items and for a null item, which turns off
            // editing.
            this._cache = item?.CacheObject as ServerConfig;
            this.CanEdit = this._cache != null;

            if (this._passwordBox != null)
            {
                this._passwordBox.Password = PasswordPlaceholder;
            }

            if (this._proxyPasswordBox != null)
            {
                this._proxyPasswordBox.Password = PasswordPlaceholder;
            }

            // Runs after the swap and the box reset, so the bindings read the new config.
            this.Refresh();
        }

        public void Save()
        {
            // With no server loaded there is nothing to write.
            if (this._cache != null)
            {
                // Passwords go in first so the config handed to Update includes them.
                this.SetPasswords();
                ConfigManager.Instance.Update(this._cache);
            }
        }

        public ICommand IConnect
        {
            get
            {
                return this._iConnect ?? (this._iConnect = new UICommand((Object p) =>
                {
                    if (this._cache != null)
                    {
                        // Typed passwords reach the config before it is registered, so the
                        // connection uses them.
                        this.SetPasswords();

                        IFtpClient client = FtpManager.Register(this._cache);

                        // Connects only when a client comes back, is not yet connected, and the
                        // explorer accepts its ID; if RegisterClient returns false, the client is
                        // left unconnected.
                        if (client != null && !client.IsConnected && this._baseModel._multiExplorer.RegisterClient(client.ID))
                        {
                            if (client.Connect())
                            {
                                // Only a successful connect saves and closes the manager; a failed
                                // one leaves the dialog open.
                                this._baseModel.ISave.Execute("CLOSE");
                            }
                        }
                    }
                },
                (p) =>
                {
                    // The command is enabled only while a server config is loaded.
                    return this._cache != null;
                }));
            }
        }

        public ICommand IPasswordLoaded
        {
            get
            {
                return this._iPasswordLoaded ?? (this._iPasswordLoaded = new UICommand<RoutedEventArgs>((RoutedEventArgs p) =>
                {
                    // Only the first box is kept; later Loaded events are ignored.
                    if (this._passwordBox == null)
                    {
                        if (p.OriginalSource is PasswordBox box)
                        {
                            this._passwordBox = box;
                        }
                    }
                }));
            }
        }

        public ICommand IProxyPasswordLoaded
        {
            get
            {
                // Same capture as IPasswordLoaded, for the proxy password box.
                return this._iProxyPasswordLoaded ?? (this._iProxyPasswordLoaded = new UICommand<RoutedEventArgs>((RoutedEventArgs p) =>
                {
                    if (this._proxyPasswordBox == null)
                    {
                        if (p.OriginalSource is PasswordBox box)
                        {
                            this._proxyPasswordBox = box;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// A box whose text differs from PasswordPlaceholder holds new input, and an empty box
        /// counts, storing an empty password. The old SecureString is disposed and a copy stored,
        /// so the config holds its own instance.
        /// </summary>
        private void SetPasswords()
        {
            if (this._passwordBox != null && this._passwordBox.Password != PasswordPlaceholder)
            {
                this._cache.Password?.Dispose();
                this._cache.Password = this._passwordBox.SecurePassword.Copy();

                // Resetting to PasswordPlaceholder makes a later Save or Connect without typing
                // keep the stored password.
                this._passwordBox.Password = PasswordPlaceholder;
            }

            // Handled apart from the server password, so one box can hold new input while the
            // other keeps the placeholder.
            if (this._proxyPasswordBox != null && this._proxyPasswordBox.Password != PasswordPlaceholder)
            {
                this._cache.ProxyPassword?.Dispose();
                this._cache.ProxyPassword = this._proxyPasswordBox.SecurePassword.Copy();

                this._proxyPasswordBox.Password = PasswordPlaceholder;
            }
        }
    }
}
