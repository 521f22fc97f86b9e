/*
 * Presents one remote FTP directory as a list of file and folder items and maps the user's keys,
 * mouse buttons, drops and clipboard actions onto the shared explorer model. A refresh lists the
 * directory on a background task, fills the items and counters, and, when tree syncing is on, also
 * fills the matching tree node. Only one listing runs at a time: a new refresh cancels the running
 * one and then waits for its lock. Work that touches bound UI state is sent through the
 * SynchronizationContext property, and commands such as create pass follow-up work as a callback
 * that runs after the listing finishes.
 */
using FtpCtrl.IO;
using FtpCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.XTools;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace FtpCtrlUI.Explorer.Models
{
    /// <summary>
    /// Describes the explorer list view.
    /// </summary>
    public sealed class ListView : ListViewBase<ListView, ListViewItem>, IDisposable
    {
        #region Member

        /// <summary>
        /// Lock held for the whole of a listing run, so two refreshes never fill Elements at once;
        /// a second run blocks here until the first leaves.
        /// </summary>
        private readonly object syncReader = new object();

        private ICommand _iCopy;
        private ICommand _iCreate;
        private ICommand _iCut;
        private ICommand _iDelete;
        private ICommand _iOnDrop;
        private ICommand _iOnKeyDown;
        private ICommand _iOnMouseDown;
        private ICommand _iOpen;
        private ICommand _iPaste;
        private ICommand _iProperties;

        /// <summary>
        /// Sets the view's own busy flag directly, separate from the explorer-wide ListingMode in
        /// BaseModel.IsBusy.
        /// </summary>
        internal void SetBusy(Boolean mode)
        {
            IsBusy = mode;
        }

        private Boolean _disposed;

        /// <summary>
        /// Cancellation source of the listing run in progress, or null when none is running; a
        /// newer Refresh uses it to stop the current run.
        /// </summary>
        private CancellationTokenSource _cts;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the ListView object.
        /// </summary>
        /// <param name="basemodel">The base model.</param>
        public ListView(Explorer basemodel)
        {
            BaseModel = basemodel;
        }

        #endregion

        #region Method

        // Public

        /// <summary>
        /// Releases all resources used by this ListView object.
        /// </summary>
        public void Dispose()
        {
            // Only the first call cancels a running listing. The source itself is disposed by that
            // run's finally block, not here.
            if (!_disposed)
            {
                _disposed = true;

                try
                {
                    // Cancels only when a source exists and is not already cancelled; a null _cts
                    // yields true through the ?? and so skips the call.
                    if (!(_cts?.IsCancellationRequested ?? true))
                        _cts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Refreshes the current directory.
        /// </summary>
        public override void Refresh() => Refresh(BaseModel.CurrentPath, default);

        /// <summary>
        /// Refreshes the specified path.
        /// </summary>
        /// <param name="path">The current path.</param>
        /// <param name="callback">The callback to execute upon the method completion.</param>
        public override void Refresh(String path, Action<CancellationToken> callback)
        {
            if (String.IsNullOrEmpty(path))
                throw FtpCtrl.Internal.ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(String));

            if (BaseModel.IsBusy == ListingMode.TreeViewItem)
                return; // prevent navigating from the address bar while expanding the tree view

            // Without a connection nothing happens: no flags change and no task starts.
            if (BaseModel.Cache.IsConnected)
            {
                BaseModel.IsBusy = ListingMode.ListView;

                // Cancelling here reaches the running task through its token; the new task then
                // waits on syncReader until the old one unlocks.
                if (IsBusy) _cts?.Cancel();

                Task.Factory.StartNew(() =>
                {
                    lock (syncReader)
                    {
                        if (BaseModel.SyncTreeView) BaseModel.TreeView.SetBusy(true);

                        // Counters and items are reset before the new listing, so the view is
                        // empty while the directory is read.
                        IsBusy = true;
                        FilesCount = 0;
                        FoldersCount = 0;

                        lock (ElementsSyncObject)
                            Elements.Clear();

                        // Send runs the delegate on the captured context and blocks until it is
                        // done, so the selection is cleared before any new item is added.
                        SynchronizationContext.Send((x) =>
                        {
                            SelectedItem = null;
                            SelectedItems.Clear();
                        }, null);

                        // Kept in a local so the finally block disposes this run's own source even
                        // if the field changes.
                        var localCTS = _cts = new CancellationTokenSource();

                        try
                        {
                            TreeViewItem treeItem = null;

                            if (BaseModel.SyncTreeView)
                            {
                                BaseModel.IsBusy = ListingMode.Done;
                                // BaseModel.IsBusy is Done only while the tree is searched for the
                                // node matching path, then set back to ListView.
                                treeItem = BaseModel.TreeView.SearchItem(path, BaseModel.TreeView.Elements[0], true, StringComparison.Ordinal, _cts.Token);
                                BaseModel.IsBusy = ListingMode.ListView;

                                if (treeItem != null)
                                    SynchronizationContext.Send((x) =>
                                    {
                                        treeItem.IsSelected = true;
                                        // The matched node loses its children here and gets one
                                        // new child for each folder found below, so the tree node
                                        // mirrors the listing.
                                        treeItem.Children.Clear();
                                    }, null);
                            }
                            else if (path == UPath.DirectorySeparator && BaseModel.TreeView.Elements[0].Children.Count == 1 && BaseModel.TreeView.Elements[0].Children[0] == null)
                            {
                                treeItem = BaseModel.TreeView.Elements[0];
                                SynchronizationContext.Send((x) =>
                                {
                                    treeItem.Children.Clear();
                                }, null);
                            }

                            // The same token cancels the remote listing, so a newer Refresh can
                            // stop it in the middle.
                            var fsis = BaseModel.Cache.IO.DirectoryInfo(path).GetFileSystemInfos(_cts.Token);
                            // Null entries are skipped, and an entry that is neither a directory
                            // nor a file info adds no item and changes no counter.
                            foreach (var fsi in fsis)
                                if (fsi != null)
                                    if (fsi is FDirectoryInfo di)
                                    {
                                        FoldersCount++;

                                        if (treeItem != null)
                                            SynchronizationContext.Send((x) =>
                                            {
                                                treeItem.Children.Add(new TreeViewItem(di, treeItem, BaseModel.TreeView));
                                            }, null);
                                        lock (ElementsSyncObject)
                                            Elements.Add(new ListViewItem(di, this));
                                    }
                                    else if (fsi is FFileInfo fi)
                                    {
                                        FilesCount++;
                                        lock (ElementsSyncObject)
                                            Elements.Add(new ListViewItem(fi, this));
                                    }

                            // A cancelled run skips expanding, sorting, the location update and
                            // the callback, and does not clear the busy flags.
                            if (!_cts.IsCancellationRequested)
                            {
                                if (BaseModel.SyncTreeView)
                                {
                                    treeItem?.Expand();
                                    treeItem?.Sort(_cts.Token);

                                    BaseModel.TreeView.SetBusy(false);
                                }

                                Sort(_cts.Token);

                                SynchronizationContext.Send((x) =>
                                {
                                    BaseModel.InfoBar.UpdateLocation(BaseModel.CurrentPath);
                                }, null);

                                // The callback gets this run's token, so it can stop early if a
                                // newer refresh cancels it.
                                callback?.Invoke(_cts.Token);

                                IsBusy = false;
                                BaseModel.IsBusy = ListingMode.Done;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed listing resets the busy flags as a finished one does, and
                            // shows why it failed.
                            if (BaseModel.SyncTreeView) BaseModel.TreeView.SetBusy(false);
                            IsBusy = false;
                            BaseModel.IsBusy = ListingMode.Done;
                            // Post does not wait, so the error box opens on the UI context while
                            // this task goes on to its finally block.
                            SynchronizationContext.Post((x) => MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error), null);
                        }
                        finally
                        {
                            // Disposes only the source created by this run, even if _cts was
                            // replaced meanwhile; the field is cleared first, also when the
                            // listing failed.
                            _cts = null;
                            localCTS?.Dispose();
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
        }

        // Internal

        internal void SyncItemCache(String oldPath, FDirectoryInfo directoryInfo)
        {
            // Updates the cached data of one existing item after a directory changed, matched by
            // its old path or its new full name.
            if (directoryInfo != null)
            {
                var foundItems = Elements.Where(e => e.Path == oldPath || e.Path == directoryInfo.FullName).ToArray();

                // Only an unambiguous match is updated. If no item matches, or both the old and
                // the new path are listed, nothing changes and no sort runs. Example: renaming /a
                // to /b finds just the /a item, updates it and sorts again.
                if (foundItems?.Length == 1)
                {
                    foundItems[0].UpdateCache(directoryInfo);

                    Sort();
                }
            }
        }

        internal Explorer BaseModel { get; private set; }

        // Private

        private void OnCreate(CreationMode p)
        {
            Boolean created = false;
            String fullName = String.Empty;
            try
            {
                switch (p)
                {
                    case CreationMode.Directory:
                        {
                            // The new folder is made in the current directory under the path that
                            // Helper.CheckFreeRemotePath returns for the localized default name.
                            var fdi = BaseModel.Cache.IO.DirectoryInfo(Helper.CheckFreeRemotePath(BaseModel.Cache, UPath.Combine(BaseModel.CurrentPath, Helper.GetString("explorer_pre_def_new_folder"))));
                            created = fdi.Create();
                            fullName = fdi.FullName;
                            break;
                        }
                    case CreationMode.None:
                        return;
                    case CreationMode.TextFile:
                        {
                            var fi = BaseModel.Cache.IO.FileInfo(Helper.CheckFreeRemotePath(BaseModel.Cache, UPath.Combine(BaseModel.CurrentPath, Helper.GetString("explorer_pre_def_new_txt"))));
                            // Create returns a stream that is closed at once, leaving an empty
                            // file; Refresh reloads the info so Exists reports the server state.
                            fi.Create().Dispose();
                            fi.Refresh();
                            created = fi.Exists;
                            fullName = fi.FullName;
                            break;
                        }
                    default:
                        return;
                }
            }
            catch (ArgumentNullException)
            {
            }

            if (created)
                Refresh(BaseModel.CurrentPath, (c) =>
                {
                    foreach (var t in Elements)
                    {
                        if (c.IsCancellationRequested)
                            return;

                        if (t.Path == fullName)
                        {
                            // Selection and rename flags are set through the UI context because
                            // the callback does not run on it.
                            SynchronizationContext.Send((x) =>
                            {
                                t.IsSelected = true;
                                t.IsRename = true;
                            }, null);

                            break;
                        }
                    }
                });
            else
                MessageBox.Show(Helper.GetString("error_create_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnDelete()
        {
            var selectedItems = SelectedItems;

            // Nothing happens without a selection. The localized message gets the item count, and
            // Yes is the default button; only Yes passes the paths on for deletion.
            if (selectedItems.Count > 0 && MessageBox.Show(String.Format(CultureInfo.InvariantCulture, Helper.GetString("explorer_delete_info"), selectedItems.Count), Helper.GetString("general_delete"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                BaseModel.WindowDelete(BaseModel, BaseModel.ID, selectedItems.Select(e => e.Path).ToList(), BaseModel.CurrentPath);
        }

        private void OnDrop(DragEventArgs p)
        {
            if (p?.Data is DataObject data)
            {
                // Ctrl gives a copy and Shift a move, each only when the source allows that
                // effect; any other case sets None. Example: Shift with only Copy allowed yields
                // None.
                if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                    p.Effects = DragDropEffects.Copy;
                else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
                    p.Effects = DragDropEffects.Move;
                else
                    p.Effects = DragDropEffects.None;

                // The data is still passed on when the effect is None. The target is the selected
                // item's path if one is selected, else the current directory.
                BaseModel.HandleDataObject(data, SelectedItem != null ? SelectedItem.Path : BaseModel.CurrentPath, p.Effects);
                p.Handled = true;
            }
        }

        private void OnKeyDown(KeyEventArgs p)
        {
            // The base handler runs first; the keys below act only if it left the event unhandled.
            base.IOnKeyDown.Execute(p);

            // While the selected item is being renamed these shortcuts are off, so Enter or Ctrl+A
            // reach the edit box; with no selection the test still passes, as null differs from
            // true.
            if (!p.Handled && SelectedItem?.IsRename != true)
            {
                if (p.Key == Key.Enter)
                {
                    IOpen.Execute(null);
                    p.Handled = true;
                }
                else if (p.Key == Key.F1)
                {
                    MessageBox.Show(FtpCtrl.FtpClient.FeaturesClient, Helper.GetString("help_features"), MessageBoxButton.OK, MessageBoxImage.Information);
                    p.Handled = true;
                }
                else if (p.Key == Key.F5)
                {
                    Refresh();
                    p.Handled = true;
                }
                else if (p.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Select all items.
                    IsSelecting = true;
                    // IsSelecting stays true while every item is marked, and OnSelectionChanged is
                    // called once after the loop.
                    foreach (ListViewItem i in Elements)
                        i.IsSelected = true;
                    IsSelecting = false;
                    OnSelectionChanged();
                    p.Handled = true;
                }
                else if (p.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    ICopy.Execute(null);
                    p.Handled = true;
                }
                else if (p.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Paste items from clipboard in the current directory path.
                    BaseModel.HandleClipboard(BaseModel.CurrentPath);
                    p.Handled = true;
                }
                else if (p.Key == Key.X && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    ICut.Execute(null);
                    p.Handled = true;
                }
            }
        }

        #endregion

        #region Interface

        #region ICopy

        /// <summary>
        /// Gets an Interface to copy selected items to clipboard.
        /// </summary>
        public override ICommand ICopy => _iCopy ?? (_iCopy = new UICommand(p =>
        {
            var dataObject = new DataObject();

            // The clipboard object carries the effect, the text marker "ftp", the explorer ID and
            // the selected paths as a file drop list; cut differs only in storing Move.
            dataObject.SetData(DragDropEffects.Copy);
            dataObject.SetData(DataFormats.Text, "ftp");
            dataObject.SetData(BaseModel.ID);
            dataObject.SetData(DataFormats.FileDrop, SelectedItems.Select(e => e.Path).ToArray());

            // Clipboard.Clear runs before the new object is stored.
            Clipboard.Clear();
            Clipboard.SetDataObject(dataObject);
        }));

        #endregion

        #region ICreate

        /// <summary>
        /// Gets an Interface to create a local object.
        /// </summary>
        public override ICommand ICreate => _iCreate ?? (_iCreate = new UICommand<CreationMode>((p) =>
        {
            OnCreate(p);
        }));

        #endregion

        #region ICut

        /// <summary>
        /// Gets an Interface to cut selected items to clipboard.
        /// </summary>
        public override ICommand ICut => _iCut ?? (_iCut = new UICommand(p =>
        {
            var dataObject = new DataObject();

            dataObject.SetData(DragDropEffects.Move);
            dataObject.SetData(DataFormats.Text, "ftp");
            dataObject.SetData(BaseModel.ID);
            dataObject.SetData(DataFormats.FileDrop, SelectedItems.Select(e => e.Path).ToArray());

            Clipboard.Clear();
            Clipboard.SetDataObject(dataObject);
        }));

        #endregion

        #region IDelete

        /// <summary>
        /// Gets an Interface to remove the selected elements.
        /// </summary>
        public override ICommand IDelete => _iDelete ?? (_iDelete = new UICommand(p =>
        {
            OnDelete();
        }));

        #endregion

        #region IOnDrop

        /// <summary>
        /// Gets an Interface to handle drag and drop operation.
        /// </summary>
        public override ICommand IOnDrop => _iOnDrop ?? (_iOnDrop = new UICommand<DragEventArgs>((p) =>
        {
            OnDrop(p);
        }));

        #endregion

        #region IOnKeyDown

        /// <summary>
        /// Gets an Interface to handle key down.
        /// </summary>
        public override ICommand IOnKeyDown => _iOnKeyDown ?? (_iOnKeyDown = new UICommand<KeyEventArgs>((p) =>
        {
            OnKeyDown(p);
        }));

        #endregion

        #region IOnMouseDown

        /// <summary>
        /// Gets an Interface to handle mouse down.
        /// </summary>
        public override ICommand IOnMouseDown => _iOnMouseDown ?? (_iOnMouseDown = new UICommand<MouseButtonEventArgs>((p) =>
        {
            // The base handler runs first; the side buttons then step back or forward in the
            // address bar history.
            base.IOnMouseDown.Execute(p);

            if (p.XButton1 == MouseButtonState.Pressed) // back
            {
                BaseModel.AddressBar.Navigate(NavigationDirection.Backward);
                p.Handled = true;
            }
            else if (p.XButton2 == MouseButtonState.Pressed) // forward
            {
                BaseModel.AddressBar.Navigate(NavigationDirection.Forward);
                p.Handled = true;
            }
        }));

        #endregion

        #region IOpen

        /// <summary>
        /// Gets an Interface to open a selected item.
        /// </summary>
        public override ICommand IOpen => _iOpen ?? (_iOpen = new UICommand((p) =>
        {
            // Nothing opens while an item is being renamed. Only folders, the up entry and aliases
            // navigate; files and other kinds are ignored.
            if (SelectedItem != null && !SelectedItem.IsRename)
                switch (SelectedItem.ID)
                {
                    case ElementType.Folder:
                    case ElementType.UpDirectory:
                    case ElementType.Alias:
                        BaseModel.NavigateTo(SelectedItem.Path);
                        break;
                }
        }));

        #endregion

        #region IPaste

        /// <summary>
        /// Gets an Interface to paste items from clipboard in the specified directory path.
        /// </summary>
        public override ICommand IPaste => _iPaste ?? (_iPaste = new UICommand<String>((p) =>
        {
            // A null parameter pastes into the current directory.
            BaseModel.HandleClipboard(p ?? BaseModel.CurrentPath);
        }, (p) =>
        {
            // The command is enabled only while the clipboard holds a file drop list.
            return Clipboard.ContainsFileDropList();
        }));

        #endregion

        #region IProperties

        /// <summary>
        /// Gets an Interface to show properties.
        /// </summary>
        public override ICommand IProperties => _iProperties ?? (_iProperties = new UICommand<Object>((p) =>
        {
            // A null parameter shows the properties of the current directory, read through the
            // connection cache.
            BaseModel.WindowProperties(BaseModel, p ?? BaseModel.Cache.IO.DirectoryInfo(BaseModel.CurrentPath), BaseModel.CurrentPath);
        }));

        #endregion

        #endregion
    }
}
