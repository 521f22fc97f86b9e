/*
 * Backs the device explorer's folder tree. It builds one root item, finds and selects a path on a
 * background task, and turns copy, cut, paste, drop, delete, create, archive and property requests
 * into calls on the owning Explorer, the clipboard or the device. Refresh calls run one at a time
 * under a private lock, and the shared CancellationTokenSource field lets a newer Refresh or
 * Dispose cancel the one in progress. SyncItemCache lets outside code update one item after its
 * directory changed on the device.
 */
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Decoder;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.XTools;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AndroidCtrlUI.Explorer.Models
{
    /// <summary>
    /// Represents the <see cref="System.Windows.Controls.TreeView"/> on the browser window.
    /// </summary>
    public sealed class TreeView : TreeViewBase<TreeView, TreeViewItem>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Lock held for a whole Refresh task, so two searches of the tree never run at the same
        /// time.
        /// </summary>
        private readonly object syncReader;
        private bool _disposed = false;
        /// <summary>
        /// Source of the Refresh task in progress; it is null whenever no Refresh is running.
        /// </summary>
        private CancellationTokenSource _cts;

        private ICommand? _iCopy;
        private ICommand? _iCreate;
        private ICommand? _iCut;
        private ICommand? _iDelete;
        private ICommand? _iOnDrop;
        private ICommand? _iOnKeyDown;
        private ICommand? _iPaste;
        private ICommand? _iProperties;
        private ICommand? _iTar;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="basemodel">Reference of class <see cref="Explorer"/>.</param>
        public TreeView(Explorer basemodel)
        {
            // Elements[0] is the root item; Refresh and SyncItemCache start every search from it.
            syncReader = new object();
            BaseModel = basemodel;
            lock (ElementsSyncObject)
                Elements.Add(new TreeViewItem(this));
        }

        #endregion Constructors

        #region Methods

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    // When _cts is null the ?? makes the test true, but _cts?.Cancel() then does
                    // nothing; a source disposed in the meantime throws ObjectDisposedException,
                    // which is ignored.
                    if (!_cts?.IsCancellationRequested ?? true)
                        _cts?.Cancel();
                }
                catch (ObjectDisposedException) { }
            }
            GC.SuppressFinalize(this);
        }

        public override void Refresh(string path, Action<CancellationToken> callback)
        {
            if (string.IsNullOrEmpty(path))
                throw ExFactory.ArgumentNullOrEmpty("path", typeof(string));
            // This path is returned at once, without any search or callback.
            if (path == "[Device]")
                return;

            // Cancelling the running source makes the older task skip its callback; the new task
            // below still waits on syncReader until the older one has left the lock.
            if (IsBusy)
                _cts?.Cancel();

            Task.Factory.StartNew(() =>
            {
                lock (syncReader)
                {
                    IsBusy = true;
                    var cts = _cts = new CancellationTokenSource();

                    // find selection in whole tree.

                    try
                    {
                        // The search result becomes SelectedItem even when the token was cancelled
                        // during the search; only the callback is skipped then.
                        SelectedItem = SearchItem(path, Elements[0], true, StringComparison.Ordinal, cts.Token);
                        if (!cts.IsCancellationRequested)
                        {
                            callback?.Invoke(_cts.Token);
                            IsBusy = false;
                        }
                    }
                    finally
                    {
                        // Cleared before disposal, also when the search or callback throws, so
                        // Dispose and a later Refresh do not cancel a disposed source through the
                        // field; a search that throws clears the busy state too.
                        _cts = null;
                        // A cancelled task leaves IsBusy alone, because the Refresh that cancelled
                        // it has already queued a task that sets it again.
                        if (!cts.IsCancellationRequested)
                            IsBusy = false;
                        cts?.Dispose();
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        #endregion Methods

        #region Commands

        /// <summary>
        /// Binding for this unit, to start copying path action.
        /// </summary>
        public override ICommand ICopy
        {
            get
            => _iCopy ?? (_iCopy = new UICommand(p =>
            {
                if (SelectedItem != null)
                {
                    // The data object holds the effect, a text marker, the device object and a
                    // drop list with the one selected path; ICut builds the same object with Move
                    // in place of Copy.
                    var dataObject = new DataObject();
                    dataObject.SetData(DragDropEffects.Copy);
                    dataObject.SetData(DataFormats.Text, "android");
                    dataObject.SetData(BaseModel.Device);
                    dataObject.SetData(DataFormats.FileDrop, new string[] { SelectedItem.Path });
                    Clipboard.Clear();
                    Clipboard.SetDataObject(dataObject);
                }
            }));
        }

        /// <summary>
        /// Binding for this unit, to start creating an element.
        /// </summary>
        public override ICommand ICreate
        => _iCreate ?? (_iCreate = new UICommand<CreationMode>(CreateElement));

        /// <summary>
        /// Binding for this unit, to start cutting path action.
        /// </summary>
        public override ICommand ICut
        {
            get
            => _iCut ?? (_iCut = new UICommand(p =>
            {
                if (SelectedItem != null)
                {
                    var dataObject = new DataObject();
                    dataObject.SetData(DragDropEffects.Move);
                    dataObject.SetData(DataFormats.Text, "android");
                    dataObject.SetData(BaseModel.Device);
                    dataObject.SetData(DataFormats.FileDrop, new string[] { SelectedItem.Path });
                    Clipboard.Clear();
                    Clipboard.SetDataObject(dataObject);
                }
            }));
        }

        /// <summary>
        /// Binding for this unit, to start deleting an element.
        /// </summary>
        public override ICommand IDelete
        {
            get
            => _iDelete ?? (_iDelete = new UICommand(p =>
            {
                // The confirmation text is formatted with a count of 1 and Yes is the default
                // button; the parent path, or "/" for an item without a parent, goes to
                // WindowDelete along with the path.
                if (SelectedItem != null && MessageBox.Show(
                    string.Format(CultureInfo.InvariantCulture, Helper.GetString("explorer_delete_info"), 1), Helper.GetString("general_delete"),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    BaseModel.WindowDelete(BaseModel, BaseModel.Device, new string[] { SelectedItem.Path }, BaseModel.UseMediaScanner,
                        SelectedItem.Parent != null ? SelectedItem.Parent.Path : "/");
            }));
        }

        /// <summary>
        /// Binding for this unit, to start transaction after dropping.
        /// </summary>
        public override ICommand IOnDrop
        => _iOnDrop ?? (_iOnDrop = new UICommand<DragEventArgs>(p =>
        {
            if (SelectedItem != null)
            {
                // Ctrl picks Copy and Shift picks Move, each only when the source allows that
                // effect; with neither key, or with Shift on a copy-only drag, the effect is None
                // and HandleDataObject is still called with it.
                if (p?.Data is DataObject dataObject)
                {
                    if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                        p.Effects = DragDropEffects.Copy;
                    else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
                        p.Effects = DragDropEffects.Move;
                    else
                        p.Effects = DragDropEffects.None;
                    BaseModel.HandleDataObject(dataObject, SelectedItem.Path, p.Effects);
                    // Marked handled so the drop event does not bubble to other handlers.
                    p.Handled = true;
                }
            }
        }));

        /// <summary>
        /// Binding for this unit, to executa the command action with keys.
        /// </summary>
        public override ICommand IOnKeyDown
        => _iOnKeyDown ?? (_iOnKeyDown = new UICommand<KeyEventArgs>(HandleKeyDown));

        /// <summary>
        /// Binding for this unit, to paste an copied path action.
        /// </summary>
        public override ICommand IPaste
        => _iPaste ?? (_iPaste = new UICommand(p =>
        {
            // The can-execute test below only enables this command while the clipboard holds a
            // file drop list.
            if (SelectedItem != null)
                BaseModel.HandleClipboard(SelectedItem.Path);
        },
        p => Clipboard.ContainsFileDropList()));

        /// <summary>
        /// Binding for this unit, to start showing the properties of the unit.
        /// </summary>
        public override ICommand IProperties
        => _iProperties ?? (_iProperties = new UICommand(p =>
        {
            if (SelectedItem != null)
                BaseModel.WindowProperties(BaseModel, SelectedItem.CacheObject, SelectedItem.Path);
        }));

        /// <summary>
        /// Binding for this unit, to create an archive.
        /// </summary>
        public ICommand ITar
        => _iTar ?? (_iTar = new UICommand<CompressionTar>(p =>
        {
            TarCreate(p);
        }));

        /// <summary>
        /// Wraps the selected item in a single TarItem with the chosen compression; the parent
        /// path, or "/" at the root, goes to WindowTar along with it.
        /// </summary>
        private void TarCreate(CompressionTar compression)
        {
            if (SelectedItem != null)
                BaseModel.WindowTar(BaseModel, BaseModel.Device, new TarItem[] { new TarItem(SelectedItem.ID, SelectedItem.Path, compression, null) },
                    true, BaseModel.UseMediaScanner, SelectedItem.Parent != null ? SelectedItem.Parent.Path : "/");
        }

        #endregion Commands

        internal Explorer BaseModel { get; private set; }

        /// <summary>
        /// Lets callers outside this class set the busy state that Refresh otherwise manages.
        /// </summary>
        internal void SetBusy(bool mode)
        {
            IsBusy = mode;
        }

        internal void SyncItemCache(string oldPath, ADirectoryInfo directoryInfo)
        {
            if (directoryInfo != null)
            {
                // The item is looked up by its old path first and by the directory's new full name
                // second, so both a renamed item and one already showing the new path are found.
                var item = SearchItem(oldPath, Elements[0], false, StringComparison.Ordinal, CancellationToken.None);
                item ??= SearchItem(directoryInfo.FullName, Elements[0], false, StringComparison.Ordinal, CancellationToken.None);
                if (item != null)
                {
                    item.UpdateCache(directoryInfo);
                    // The parent is sorted again because the updated cache can change where the
                    // item belongs among its siblings.
                    item.Parent?.Sort(CancellationToken.None);

                    // Children are reloaded only if the item is expanded or its first child slot
                    // is not null, so an item whose children were never loaded stays as it is.
                    if (item.IsExpanded || (item.Children.Count > 0 && item.Children[0] != null))
                        item.Refresh(CancellationToken.None);
                }
            }
        }

        private void CreateElement(CreationMode p)
        {
            if (SelectedItem != null)
            {
                var result = false;
                var path = string.Empty;

                try
                {
                    switch (p)
                    {
                        case CreationMode.Folder:
                            {
                                // A new folder goes inside the selected item, under the default
                                // name after it has passed through Helper.CheckFreeRemotePath.
                                var name = Helper.CheckFreeRemotePath(BaseModel.Cache, UPath.Combine(SelectedItem.Path, Helper.GetString("explorer_pre_def_new_folder")));
                                var directory = BaseModel.Cache.Device.IO.DirectoryInfo(name);
                                result = directory.Create();
                                path = directory.FullName;
                            }
                            break;
                        case CreationMode.File:
                            {
                                // Unlike a folder, a new file goes into BaseModel.CurrentPath and
                                // not into the selected item.
                                var file= BaseModel.Cache.Device.IO.FileInfo(Helper.CheckFreeRemotePath(BaseModel.Cache, UPath.Combine(BaseModel.CurrentPath, Helper.GetString("explorer_pre_def_new_txt"))));
                                using(file.Create()) { }
                                // Refresh reloads the file's info, so Exists shows whether the
                                // create call really produced the file.
                                file.Refresh();
                                result = file.Exists;
                            }
                            break;
                        case CreationMode.Link:
                            // Links are not created here; Link and any other mode return with no
                            // message.
                            return;
                        default:
                            return;
                    }
                }
                catch (ArgumentNullException) { }

                // An ArgumentNullException above leaves result false and leads to the error
                // message below.
                if (result)
                {
                    if (p == CreationMode.Folder)
                    {
                        // The selected item is reloaded so the new folder appears among its
                        // children before the loop looks for it by full path.
                        SelectedItem.Refresh(CancellationToken.None);
                        TreeViewItem? created = null;
                        foreach (TreeViewItem item in SelectedItem.Children)
                        {
                            if (item != null && item.Path == path)
                            {
                                created = item;
                                break;
                            }
                        }

                        // Selection and rename mode are set through SynchronizationContext.Send,
                        // which waits until the delegate has run on that context, so the user can
                        // name the new folder at once; a new file gets neither.
                        if (created != null)
                            SynchronizationContext.Send(x =>
                            {
                                created.IsSelected = true;
                                created.IsRename = true;
                            }, null);
                    }
                }
                else
                    MessageBox.Show(Helper.GetString("error_create_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void HandleKeyDown(KeyEventArgs p)
        {
            // The base key handling runs first; the keys below are only checked when it has not
            // handled the event.
            base.IOnKeyDown.Execute(p);

            // With no selected item the left side is null, which is not equal to true, so nothing
            // else runs; while the item is being renamed the keys go to the rename editor.
            if (!p.Handled && !SelectedItem?.IsRename == true)
            {
                if (p.Key == Key.F5)
                {
                    SelectedItem.Refresh(CancellationToken.None);
                    p.Handled = true;
                    return;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (p.Key == Key.C)
                    {
                        ICopy.Execute(null);
                        p.Handled = true;
                    }
                    else if (p.Key == Key.V)
                    {
                        // Ctrl+V calls HandleClipboard directly and does not go through IPaste's
                        // clipboard test.
                        BaseModel.HandleClipboard(SelectedItem.Path);
                        p.Handled = true;
                    }
                    else if (p.Key == Key.X)
                    {
                        ICut.Execute(null);
                        p.Handled = true;
                    }
                }
            }
        }
    }
}
