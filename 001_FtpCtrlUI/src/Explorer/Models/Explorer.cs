/*
 * Binds an FTP explorer view (address bar, tree, list and info bar) to one client ID and gets that
 * client lazily from FtpManager. The constructor registers the drag-and-drop copy handlers and
 * creates the Connector. When ActOnDllSelection is set, it also follows FtpManager's Selected and
 * Removed events so the explorer tracks the globally chosen client. Client Connected and
 * Disconnected events, selection changes and removal all rebuild the views through Reset, which
 * runs via SynchronizationContext.Send. Navigation, drops and the delete and properties windows
 * refresh the list only while the explorer still shows the affected path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.IO;
using FtpCtrlUI.Explorer.Actions.Models;
using FtpCtrlUI.Explorer.Actions.Windows;
using FtpCtrlUI.Explorer.Log;
using SharedUI.Base;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.Explorer.Properties;
using SharedUI.Explorer.Shares.Models;
using SharedUI.Log;
using PropWindow = FtpCtrlUI.Explorer.Actions.Windows.Properties;
using PropModel = FtpCtrlUI.Explorer.Actions.Models.Properties;
using FtpDelete = FtpCtrlUI.Explorer.Actions.Windows.Delete;
using FtpListView = FtpCtrlUI.Explorer.Models.ListView;
using FtpTreeView = FtpCtrlUI.Explorer.Models.TreeView;
using FtpCopy = FtpCtrlUI.Explorer.Actions.Windows.Copy;

namespace FtpCtrlUI.Explorer.Models
{
    /// <summary>
    /// The <see cref="Explorer"/> class.
    /// </summary>
    public sealed class Explorer 
        : ExplorerBase<TreeView, TreeViewItem, ListView, ListViewItem, InfoBar>
        , IDisposable
    {
        #region Filed

        /// <summary>
        /// Client ID, null when no client is attached; the Cache getter looks up a client only
        /// while this is non-empty.
        /// </summary>
        private string _ID;
        private bool _disposed;
        /// <summary>
        /// When true, this instance is subscribed to FtpManager.Selected and FtpManager.Removed;
        /// the property setter and Dispose keep the subscription in step with this flag.
        /// </summary>
        private bool _actOnDllSelection;
        /// <summary>
        /// Only accessed through IsBusy under syncBusy; changing it raises no property
        /// notification.
        /// </summary>
        private ListingMode _isBusy;

        /// <summary>
        /// Lazily filled by the Cache getter for the current _ID. It is set back to null whenever
        /// the ID changes, so the next read fetches the client for the new ID.
        /// </summary>
        private IFtpClient _cache;
        private LogView _logView;
        private Connector _connector;

        /// <summary>
        /// The delegate instance.
        /// </summary>
        private DeleteWindow _deleteWindowHandler = null;

        /// <summary>
        /// The delegate instance.
        /// </summary>
        private PropertiesWindow _propertiesWindowHandler;

        /// <summary>
        /// The close command.
        /// </summary>
        private ICommand _iClose;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="Explorer"/> class.
        /// </summary>
        public Explorer()
            : this(false)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="Explorer"/> class.
        /// </summary>
        public Explorer(bool actOnDllSelection, string? clientID = null)
        {
            // Runs first so the CopyHandler list is populated before any drop can reach
            // HandleDataObject.
            AssignCopyHandler();

            // The null-forgiving operator only silences the compiler; _ID really is null when no
            // clientID is passed.
            _ID = clientID!;
            _actOnDllSelection = actOnDllSelection;
            _connector = new Connector(this, clientID);

            // Subscribes under the same condition that Dispose uses to unsubscribe, so each
            // subscription has a matching removal.
            if (_actOnDllSelection)
            {
                FtpManager.Selected += Selected;
                FtpManager.Removed += Removed;
            }

            // Reading Cache triggers the FtpManager lookup. If no client exists for this ID, no
            // events are attached and _logView stays null.
            if (Cache is not null)
            {
                Cache.Connected += Connected;
                Cache.Disconnected += Disconnected;
                _logView = new LogView(_ID);
            }
        }

        /// <summary>
        /// syncClientID guards _ID and is always taken before syncCache in the Cache getter.
        /// Monitor locks are re-entrant, so the ID setter can read Cache on the same thread while
        /// it still holds syncClientID.
        /// </summary>
        private readonly object syncActOnDllSelection = new();
        private readonly object syncBusy = new();
        private readonly object syncClientID = new();
        private readonly object syncCache = new();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets <see cref="ActOnDllSelection"/>.
        /// </summary>
        public bool ActOnDllSelection
        {
            get
            { 
                lock (syncActOnDllSelection)
                    return _actOnDllSelection; 
            }
            set 
            {
                // Acts only on a real change, so setting the same value twice never adds a second
                // handler to FtpManager's events.
                lock (syncActOnDllSelection)
                    if (_actOnDllSelection != value)
                    {

                        _actOnDllSelection = value;
                        OnPropertyChanged(nameof(ActOnDllSelection));

                        if (_actOnDllSelection)
                        {
                            FtpManager.Selected += Selected;
                            FtpManager.Removed += Removed;
                        }
                        else
                        {
                            FtpManager.Selected -= Selected;
                            FtpManager.Removed -= Removed;
                        }
                    }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="IsBusy"/>.
        /// </summary>
        internal ListingMode IsBusy 
        {
            get
            { 
                lock (syncBusy)
                    return _isBusy; 
            }
            set 
            {
                lock (syncBusy)
                    if (_isBusy != value)
                    {
                        _isBusy = value;
                    }
            }
        }

        /// <summary>
        /// Gets or sets the id of the client.
        /// </summary>
        public string ID 
        {
            get
            {
                lock (syncClientID)
                    return _ID;
            }
            set
            {
                // While following FtpManager selection, an ID that is already set cannot be
                // replaced here and the assignment is silently ignored. For example, with
                // ActOnDllSelection true and _ID "a", setting "b" does nothing, but if _ID is
                // null, "b" is accepted.
                lock (syncClientID)
                    if (!ActOnDllSelection || String.IsNullOrEmpty(_ID))
                        if (_ID != value)
                        {
                            // Detaches from the old client before _ID changes, because Cache still
                            // returns the client cached for the old ID. Setting Cache to null
                            // forces a fresh lookup afterwards.
                            if (Cache is not null)
                            {
                                Cache.Connected -= Connected;
                                Cache.Disconnected -= Disconnected;

                                LogView?.Dispose();                                
                                Cache = null;
                            }

                            _ID = value;
                            OnPropertyChanged(nameof(ID));

                            // This read of Cache fetches the client for the new _ID. If none is
                            // found, no events are attached and the old, already disposed LogView
                            // stays assigned.
                            if (Cache is not null)
                            {
                                Cache.Connected += Connected;
                                Cache.Disconnected += Disconnected;
                                LogView = new LogView(_ID);
                            }

                            // The Connector is updated even when no client was found for the new
                            // ID.
                            Connector.UpdateClient(_ID);
                        }
            }
        }        

        /// <summary>
        /// Gets or sets the cache of the client.
        /// </summary>
        internal IFtpClient? Cache
        {
            get
            {
                lock (syncClientID)
                    lock (syncCache)
                    {
                        // A lookup that returns null is not remembered, so every later read tries
                        // FtpManager again until a client exists.
                        if (_cache is null && !String.IsNullOrEmpty(_ID))
                            _cache = FtpManager.Instance(_ID);

                        return _cache;
                    }
            }            
            // Takes only syncCache, so setting Cache never waits on syncClientID.
            private set 
            {
                lock (syncCache)
                    _cache = value;
            }
        }

        /// <summary>
        /// Gets or sets the connector.
        /// </summary>
        public Connector Connector 
        {
            get { return _connector; }
            set
            {
                if (_connector != value)
                {
                    _connector = value;
                    OnPropertyChanged(nameof(Connector));
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="LogView"/>.
        /// </summary>
        public LogView LogView 
        {
            get { return _logView; }
            set
            {
                if (_logView != value)
                {
                    _logView = value;
                    OnPropertyChanged(nameof(LogView));
                }
            }
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// Releases all resources used by this <see cref="Explorer"/>.
        /// </summary>
        public void Dispose()
        {
            // The _disposed flag makes repeated calls skip the cleanup.
            if (!_disposed)
            {
                _disposed = true;

                // Disposes the log view before the event handlers and views are released.
                _logView?.Dispose();                

                if (ActOnDllSelection)
                {
                    FtpManager.Selected -= Selected;
                    FtpManager.Removed -= Removed;                    
                }

                // The views are disposed before their references are cleared below, so their own
                // cleanup still sees a valid owner.
                TreeView?.Dispose();
                ListView?.Dispose();

                // Detaches from the client with the same handlers that the constructor, ID setter
                // or Selected attached.
                if (Cache is not null)
                {
                    Cache.Connected -= Connected;
                    Cache.Disconnected -= Disconnected;
                    Cache = null;
                }

                Connector = null!;
                AddressBar = null!;
                TreeView = null!;
                ListView = null!;
                InfoBar = null!;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Navigates to the specified path.
        /// </summary>
        /// <param name="path"><see cref="String"/>.</param>
        public override void NavigateTo(string path)
        {
            // Without a client ID there is nothing to list, so navigation is ignored.
            if (String.IsNullOrEmpty(ID))
                return;

            // Navigation happens only while the client is connected, and only to a non-empty path
            // that differs from CurrentPath; this avoids pushing duplicate address bar entries and
            // reloading the same listing.
            if (Cache!.IsConnected)
                if (!String.IsNullOrEmpty(path) && CurrentPath != path)
                {
                    // The path is stored in its UPath.AdjustDirectory form, and that stored value
                    // is what the address bar receives and later comparisons use.
                    CurrentPath = UPath.AdjustDirectory(path);
                    AddressBar.Add(CurrentPath);

                    ListView.Refresh(CurrentPath);
                }
        }

        /// <summary>
        /// Navigates to the parent path. 
        /// </summary>
        public override void NavigateToParent()
        {
            // "/" has no parent, so the root stays put; any other path moves to the directory that
            // UPath.GetDirectory returns for it.
            if (CurrentPath != "/")
                NavigateTo(UPath.GetDirectory(CurrentPath));
        }

        /// <summary>
        /// Handles the DataObject.
        /// </summary>
        /// <param name="dataObject"> <see cref="IDataObject"/>.</param>
        /// <param name="dest"> <see cref="String"/>.</param>
        /// <param name="effects"> <see cref="DragDropEffects"/>.</param>
        public override void HandleDataObject
            (IDataObject dataObject, string dest, DragDropEffects effects)
        {
            // Only file-drop payloads with a non-empty destination are handled; anything else is
            // ignored without feedback.
            if (!String.IsNullOrEmpty(dest))
                if (dataObject is not null)
                    if (dataObject.GetDataPresent(DataFormats.FileDrop))
                    {                        
                        var dropList = (string[])dataObject.GetData(DataFormats.FileDrop);
                        if (dropList?.Length > 0)
                        {                            
                            // If the segment after the last separator is non-empty, dest does not
                            // end in a separator and is reduced with UPath.GetDirectory. For
                            // example, "/a/b/" is kept as it is, while "/a/b" is passed through
                            // GetDirectory.
                            string[] arr = dest.Split(UPath.DirectorySeparatorChar);
                            if (!String.IsNullOrEmpty(arr[arr.Length-1]))
                                dest = UPath.GetDirectory(dest);
                            

                            // The Text format carries the sender tag that selects a copy handler;
                            // it is empty when the source supplies none.
                            string sender = dataObject.GetData(DataFormats.Text) as string 
                                ?? String.Empty;

                            for (int i = 0; i < CopyHandler.Count; i++)
                            { 
                                // Because && binds tighter than ||, the "local" handler matches
                                // whenever the sender is empty or "local", without checking its
                                // data type. Any other handler matches only when the sender equals
                                // its tag and its DataType format is present. For example, sender
                                // "ftp" with string data picks the "ftp" handler, and an empty
                                // sender picks "local".
                                if (CopyHandler[i].Sender == "local" &&
                                    (String.IsNullOrEmpty(sender) || sender == CopyHandler[i].Sender) ||
                                    sender == CopyHandler[i].Sender &&
                                    dataObject.GetDataPresent(CopyHandler[i].DataType))
                                {
                                    bool moveElements = false;

                                    // Move wins when both Move and Copy are allowed; with neither
                                    // flag set the operation stays a copy.
                                    if ((effects & DragDropEffects.Move) == DragDropEffects.Move)      
                                        moveElements = true;
                                    else if ((effects & DragDropEffects.Copy) == DragDropEffects.Copy) 
                                        moveElements = false;                                        
    
                                    // The first matching handler gets the drop; the fixed "ftp"
                                    // receiver tag marks this explorer as the target, and the
                                    // return stops the search.
                                    CopyHandler[i].Action.Invoke(
                                         this
                                        ,dataObject.GetData(CopyHandler[i].DataType)
                                        ,sender!
                                        ,"ftp"
                                        ,dest!
                                        ,dropList
                                        ,moveElements);

                                    return;
                                }                                
                            }
                        }
                    }
        }

        /// <summary>
        /// Resets this <see cref="Explorer"/>.
        /// </summary>
        public override void Reset(bool onlyTreeList = false)
        {
            // Cleared first so that CurrentPath stays empty when no client is attached.
            CurrentPath = String.Empty;

            if (!String.IsNullOrEmpty(ID))
            {
                // A rebuilt explorer always starts at the client's current working directory.
                CurrentPath = UPath.AdjustDirectory(Cache!.WorkingDirectory);

                // With onlyTreeList set, the existing address bar and its history are kept.
                if (!onlyTreeList)
                    AddressBar = new AddressBar(
                        NavigateTo, NavigateToParent, CurrentPath);

                // The old views are disposed before they are replaced. The InfoBar is then built
                // on the new list view, and the first listing is loaded last, once every view
                // exists.
                TreeView?.Dispose();
                TreeView = new FtpTreeView(this);

                ListView?.Dispose();
                ListView = new FtpListView(this);

                InfoBar = new InfoBar(ListView);

                ListView.Refresh(CurrentPath);
            }
            else
            {
                // Without a client, every view is dropped so the UI shows nothing.
                AddressBar = null!;

                TreeView?.Dispose();
                TreeView = null!;

                ListView?.Dispose();
                ListView = null!;

                InfoBar = null!;
            }
        }

        /// <summary>
        /// Refresh the data.
        /// </summary>
        public void Refresh() => ListView.Refresh(CurrentPath);                        

        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        public ICommand IClose
        {
            get { return _iClose; }
            set
            {
                if (_iClose != value)
                {
                    _iClose = value;
                    OnPropertyChanged(nameof(IClose));
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="DeleteWindow"/> method.
        /// </summary>
        public DeleteWindow WindowDelete
        {
            get
            {
                // Creates the default delete handler on first use. When the delete window reports
                // completion, the explorer refreshes only if it still shows refreshPath, so a
                // folder the user has since left is not reloaded.
                _deleteWindowHandler ??= new DeleteWindow((view, client, toDelete, refreshPath) =>
                    new FtpDelete(client, toDelete, (s, e) =>
                    {
                        if (view is Explorer ftpExplorer &&
                            ftpExplorer.CurrentPath == refreshPath)
                        {
                            ftpExplorer.Refresh();
                        }
                    }).Show());

                return _deleteWindowHandler;
            }            
            set
            {
                if (_deleteWindowHandler != value)
                {
                    _deleteWindowHandler = value;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="PropertiesWindow"/> method
        /// </summary>
        public PropertiesWindow WindowProperties
        {
            get
            {
                // Creates the default properties handler on first use. After the window closes,
                // the explorer refreshes only if the properties were saved and it is still on
                // refreshPath.
                _propertiesWindowHandler ??= new PropertiesWindow(
                    (view, item, refreshPath) =>
                    new PropWindow(item, (s, e) =>
                    {
                        if (s is PropModel properties)
                            if (properties.IsSaved)
                            {
                                if (view is Explorer ftpExplorer)
                                    if (ftpExplorer.CurrentPath == refreshPath)
                                        ftpExplorer.Refresh();
                            }
                    }).Show()
                );

                return _propertiesWindowHandler;
            }
            set
            {
                if (_propertiesWindowHandler != value)
                {
                    _propertiesWindowHandler = value;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the client connection has occurred.
        /// </summary>
        private void Connected(object? sender, ClientConnectedEventArgs e)
        {
            // The client's events are filtered by ID, and Reset runs through
            // SynchronizationContext.Send, which blocks the raising thread until the views have
            // been rebuilt.
            if (ID == e.ID)
            {
                SynchronizationContext.Send(x =>
                {
                    Reset();
                }, null);
            }
        }

        /// <summary>
        /// Occurs when the client disconnection has occurred.
        /// </summary>
        private void Disconnected(object? sender, ClientDisconnectedEventArgs e)
        {
            if (ID == e.ID)
            {
                SynchronizationContext.Send(x =>
                {
                    Reset();
                }, null);
            }
        }

        /// <summary>
        /// Occurs when the client selectioned has occurred.
        /// </summary>
        private void Selected(object? sender, ClientSelectedEventArgs e)
        {
            // Reacts only when a different client is selected: it detaches from the old client,
            // switches the ID, attaches to the new client, updates the Connector and rebuilds the
            // views.
            if (ID != e.ID)
            {
                if (Cache is not null)
                {
                    Cache.Connected -= Connected;
                    Cache.Disconnected -= Disconnected;

                    LogView?.Dispose();
                    Cache = null;
                }

                // _ID is written directly because the ID setter ignores changes while following
                // selection once an ID is set.
                lock (syncClientID)
                {
                    _ID = e.ID;
                    OnPropertyChanged(nameof(ID));
                }

                if (Cache is not null)
                {
                    Cache.Connected += Connected;
                    Cache.Disconnected += Disconnected;
                    LogView = new LogView(ID);
                }

                Connector.UpdateClient(ID);

                SynchronizationContext.Send(x =>
                {
                    Reset();
                }, null);
            }
        }

        /// <summary>
        /// Occurs when the client removed has occurred.
        /// </summary>
        private void Removed(object? sender, ClientRemovedEventArgs e)
        {
            // Clears the ID first. The old client stays reachable through _cache until Cache is
            // set to null, so its handlers can still be removed; Reset then takes the no-client
            // branch.
            if (ID == e.ID)
            {
                lock (syncClientID)
                {
                    _ID = null!;
                    OnPropertyChanged(nameof(ID));
                }

                if (Cache is not null)
                {
                    Cache.Connected -= Connected;
                    Cache.Disconnected -= Disconnected;

                    LogView?.Dispose();
                    Cache = null;
                }

                SynchronizationContext.Send(x =>
                {
                    Reset();
                }, null);
            }
        }           

        /// <summary>
        /// Assign 'CopyHandlers'.
        /// </summary>
        private void AssignCopyHandler()
        {
            // Handler for drops that come from an FTP explorer; the string payload is passed to
            // the copy window as its first argument.
            CopyHandler.Add(new("ftp", typeof(string), (view, id, sender, receiver, dest, dropList, moveElements) =>            
            {
                if (view is Explorer ftpExplorer)
                    if (id is string propMessage)
                    {
                        // The source location is remembered so that a move can also refresh the
                        // folder the items left.
                        string oldLoc = ftpExplorer.CurrentPath;
                        for (int i = 0; i < dropList.Length; i++)
                            if (!String.IsNullOrEmpty(dropList[i]))
                            {
                                // The whole drop is cancelled if any item would land on itself.
                                // For example, with dest "/a/", the file "/a/f.txt" matches dest +
                                // "f.txt", and the folder "/a/sub/" splits to a last segment ""
                                // and matches dest + "sub" + "/".
                                string[] cArr = dropList[i].Split('/');
                                if (dropList[i] == dest + cArr[cArr.Length - 1] ||
                                    dropList[i] == dest + cArr[cArr.Length - 2] + "/")
                                {
                                    return;
                                }
                            }                        
                        
                        // When the copy finishes, the explorer refreshes if it shows either the
                        // destination or the original location.
                        new FtpCopy(propMessage, sender, receiver, dest, dropList, moveElements, (s, e) =>
                        {
                            if (ftpExplorer.CurrentPath == dest)
                            {
                                ftpExplorer.Refresh();
                            }
                            else if (ftpExplorer.CurrentPath == oldLoc)
                            {
                                ftpExplorer.Refresh();
                            }
                        }).Show();                        
                    }
            }));

            // Handler for drops from a local source; it passes this explorer's client ID and
            // refreshes only when the explorer shows the destination.
            CopyHandler.Add(new("local", typeof(string), (view, id, sender, receiver, dest, dropList, moveElements)
                => 
                {
                    if (view is Explorer ftpExplorer)
                        new FtpCopy(ftpExplorer.ID, sender, receiver, dest, dropList, moveElements, (s, e) =>
                        {
                            if (ftpExplorer.CurrentPath == dest)
                            {
                                ftpExplorer.Refresh();
                            }
                        }).Show();

                }));
        }

        #endregion
    }
}
