// Stand-in for the missing SharedUI UI helper library: base of an explorer (tree, list, bars).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using SharedUI.Base;
using SharedUI.Explorer.Shares.Models;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Holds the parts of one explorer (address bar, tree, list and info bar), the current path and
    /// the handlers that copy dropped or pasted items. Create it on the UI thread: it keeps that
    /// thread's <see cref="System.Threading.SynchronizationContext"/>.
    /// </summary>
    public abstract class ExplorerBase<TTreeView, TTreeViewItem, TListView, TListViewItem, TInfoBar> : INotify
        where TTreeView : TreeViewBase<TTreeView, TTreeViewItem>
        where TTreeViewItem : TreeViewItemBase<TTreeViewItem, TTreeView>
        where TListView : ListViewBase<TListView, TListViewItem>
        where TListViewItem : ListViewItemBase<TListViewItem, TListView>
        where TInfoBar : InfoBarBase<TListView, TListViewItem>
    {
        #region Fields

        private string _currentPath;
        private AddressBar _addressBar;
        private TTreeView _treeView;
        private TListView _listView;
        private TInfoBar _infoBar;
        private bool _syncTreeView;
        private ViewLayout _layout;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance and keeps the current (UI) synchronization context.
        /// </summary>
        protected ExplorerBase()
        {
            SynchronizationContext = SynchronizationContext.Current;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the address bar.
        /// </summary>
        public AddressBar AddressBar
        {
            get => _addressBar;
            set
            {
                if (!ReferenceEquals(_addressBar, value))
                {
                    _addressBar = value;
                    OnPropertyChanged(nameof(AddressBar));
                }
            }
        }

        /// <summary>
        /// Gets the handlers for dropped or pasted items, in order; the first that matches wins.
        /// </summary>
        public List<CopyHandler> CopyHandler { get; } = new List<CopyHandler>();

        /// <summary>
        /// Gets or sets the path that is listed.
        /// </summary>
        public string CurrentPath
        {
            get => _currentPath;
            set
            {
                if (_currentPath != value)
                {
                    _currentPath = value;
                    OnPropertyChanged(nameof(CurrentPath));
                }
            }
        }

        /// <summary>
        /// Gets or sets the info bar.
        /// </summary>
        public TInfoBar InfoBar
        {
            get => _infoBar;
            set
            {
                if (!ReferenceEquals(_infoBar, value))
                {
                    _infoBar = value;
                    OnPropertyChanged(nameof(InfoBar));
                }
            }
        }

        /// <summary>
        /// Gets or sets the layout of the explorer view.
        /// </summary>
        public ViewLayout Layout
        {
            get => _layout;
            set
            {
                if (_layout != value)
                {
                    _layout = value;
                    OnPropertyChanged(nameof(Layout));
                }
            }
        }

        /// <summary>
        /// Gets or sets the list view.
        /// </summary>
        public TListView ListView
        {
            get => _listView;
            set
            {
                if (!ReferenceEquals(_listView, value))
                {
                    _listView = value;
                    OnPropertyChanged(nameof(ListView));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether listing a folder also selects and expands it in the tree.
        /// </summary>
        public bool SyncTreeView
        {
            get => _syncTreeView;
            set
            {
                if (_syncTreeView != value)
                {
                    _syncTreeView = value;
                    OnPropertyChanged(nameof(SyncTreeView));
                }
            }
        }

        /// <summary>
        /// Gets the synchronization context of the thread that created the explorer.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>
        /// Gets or sets the tree view.
        /// </summary>
        public TTreeView TreeView
        {
            get => _treeView;
            set
            {
                if (!ReferenceEquals(_treeView, value))
                {
                    _treeView = value;
                    OnPropertyChanged(nameof(TreeView));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies or moves the items a data object carries into the destination.
        /// </summary>
        public abstract void HandleDataObject(IDataObject dataObject, string dest, DragDropEffects effects);

        /// <summary>
        /// Opens the path.
        /// </summary>
        public abstract void NavigateTo(string path);

        /// <summary>
        /// Opens the parent of the current path.
        /// </summary>
        public abstract void NavigateToParent();

        /// <summary>
        /// Rebuilds the views.
        /// </summary>
        public abstract void Reset(bool onlyTreeList = false);

        /// <summary>
        /// Pastes the files on the clipboard into the destination. A copy or cut made by an
        /// explorer stores its <see cref="DragDropEffects"/> beside the files; files copied
        /// elsewhere carry none and are copied.
        /// </summary>
        /// <param name="destinationPath">The destination folder.</param>
        public void HandleClipboard(string destinationPath)
        {
            IDataObject obj = Clipboard.GetDataObject();
            if (obj is not null && obj.GetDataPresent(DataFormats.FileDrop))
            {
                DragDropEffects effects = obj.GetDataPresent(typeof(DragDropEffects)) && obj.GetData(typeof(DragDropEffects)) is DragDropEffects stored
                    ? stored
                    : DragDropEffects.Copy;

                HandleDataObject(obj, destinationPath, effects);
            }
        }

        /// <summary>
        /// Adds a copy handler; one registered earlier for the same sender is replaced.
        /// </summary>
        public void RegisterCopyHandler(string sender, Type dataType, CopyWindow action)
        {
            lock (CopyHandler)
            {
                CopyHandler.RemoveAll(h => h.Sender == sender);
                CopyHandler.Add(new CopyHandler(sender, dataType, action));
            }
        }

        #endregion
    }
}
