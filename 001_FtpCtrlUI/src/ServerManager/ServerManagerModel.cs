/*
 * View model of the server manager dialog. It mirrors ConfigManager's groups and servers into two
 * observable lists in sorted order, and owns the tree model and the ServerView editor. The
 * constructor loads the config before it creates those two, so IReload reaches them through null
 * checks. A close callback is invoked by IClose or ISave("CLOSE") and then cleared. Disposing
 * clears the editor, which saves pending edits into ConfigManager, and disposes the tree once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.Config;
using FtpCtrl.Internal;
using FtpCtrlUI.ServerManager.Models;
using SharedUI.XTools;

namespace FtpCtrlUI.ServerManager
{
    public sealed class ServerManagerModel : INotify, IDisposable
    {
        private Boolean _disposed;
        /// <summary>
        /// Cleared after each invoke, so the callback fires at most once across IClose and ISave.
        /// </summary>
        private event EventHandler _onClose;
        /// <summary>
        /// Internal so that ServerView's IConnect can register clients with the explorer.
        /// </summary>
        internal readonly Explorer.MultiExplorerModel _multiExplorer;
        private ICommand _iClose;
        private ICommand _iReload;
        private ICommand _iSave;

        /// <summary>
        /// Both lists are cleared, refilled and sorted by IReload.
        /// </summary>
        public ObservableCollection<GroupConfig> Groups { get; } = new ObservableCollection<GroupConfig>();

        public ObservableCollection<ServerConfig> Server { get; } = new ObservableCollection<ServerConfig>();

        public ServerManagerModel(Explorer.MultiExplorerModel multiExplorer, EventHandler onClose = null)
        {
            this._multiExplorer = multiExplorer;

            // Runs while TreeView and ServerView are still null, so here it only refreshes
            // ConfigManager and fills the lists.
            this.IReload.Execute("CONFIG");

            this.TreeView = new Models.TreeView(this);
            this.ServerView = new Models.ServerView(this);

            if (onClose != null)
            {
                this._onClose += onClose;
            }
        }

        ~ServerManagerModel()
        {
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            // Runs on every Dispose call, repeated ones included. Only the tree disposal is
            // guarded by _disposed, and the finalizer skips this step. The tree is missing when
            // the constructor failed before creating it.
            if (disposing)
            {
                // Edit(null) saves the editor's pending edits into ConfigManager and leaves it
                // empty.
                this.ServerView.Edit(null);
            }

            if (!this._disposed)
            {
                this._disposed = true;
                this.TreeView?.Dispose();
            }
        }

        public Models.TreeView TreeView { get; }

        public Models.ServerView ServerView { get; }

        public ICommand IClose
        {
            get
            {
                return this._iClose ?? (this._iClose = new UICommand((Object p) =>
                {
                    this._onClose?.Invoke(null, EventArgs.Empty);
                    this._onClose = null;
                }));
            }
        }

        public ICommand IConnect
        {
            get
            {
                // Forwards to the editor's command, so both bindings share one instance.
                return this.ServerView.IConnect;
            }
        }

        public ICommand IReload
        {
            get
            {
                return this._iReload ?? (this._iReload = new UICommand<String>((String p) =>
                {
                    // Only "CONFIG" rereads the configuration; any other parameter just copies
                    // ConfigManager's current lists. The editor is cleared first so that it holds
                    // no config object from before the refresh.
                    if (p != null && p == "CONFIG")
                    {
                        this.ServerView?.Edit(null);
                        ConfigManager.Instance.Refresh();
                    }

                    this.Groups.Clear();
                    this.Server.Clear();

                    foreach (GroupConfig group in ConfigManager.Instance.GetGroups())
                    {
                        this.Groups.Add(group);
                    }

                    foreach (ServerConfig server in ConfigManager.Instance.GetServers())
                    {
                        this.Server.Add(server);
                    }

                    Int32 index;
                    List<GroupConfig> sortedGroups = new List<GroupConfig>(this.Groups);
                    List<ServerConfig> sortedServers = new List<ServerConfig>(this.Server);

                    // The sorted copies give the target order, and the live collections are
                    // reordered with Move, which raises move notifications. Slots before target are
                    // already final, e.g. [C,A,B]: move A to 0 gives [A,C,B], then move B to 1
                    // gives [A,B,C].
                    sortedGroups.Sort();
                    sortedServers.Sort();

                    for (Int32 target = 0; target < sortedGroups.Count; target++)
                    {
                        index = this.Groups.IndexOf(sortedGroups[target]);
                        if (index != target)
                        {
                            this.Groups.Move(index, target);
                        }
                    }

                    for (Int32 target = 0; target < sortedServers.Count; target++)
                    {
                        index = this.Server.IndexOf(sortedServers[target]);
                        if (index != target)
                        {
                            this.Server.Move(index, target);
                        }
                    }

                    // A reload from the file also rebuilds the tree, whose items hold the old
                    // config objects.
                    if (p == "CONFIG")
                    {
                        this.TreeView?.Load();
                    }
                }));
            }
        }

        public ICommand ISave
        {
            get
            {
                return this._iSave ?? (this._iSave = new UICommand<String>((String p) =>
                {
                    // The editor's pending edits must reach ConfigManager before
                    // ConfigManager.Save writes them out.
                    this.ServerView.Save();
                    ConfigManager.Instance.Save();

                    // IConnect passes "CLOSE" after a successful connect.
                    if (p == "CLOSE")
                    {
                        this._onClose?.Invoke(null, EventArgs.Empty);
                        this._onClose = null;
                    }
                }));
            }
        }
    }
}
