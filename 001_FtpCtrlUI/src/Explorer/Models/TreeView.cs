/*
 * Holds the explorer tree for one remote connection, with the root item added in the constructor
 * and searched from as Elements[0]. Each command is built on its first read and cached, and most
 * of them act on SelectedItem and hand the actual work to the owning Explorer (BaseModel). Copy
 * and cut put the selected path on the clipboard; paste, drop and delete pass it back to
 * BaseModel. Refresh runs a cancellable search on a background task, and SyncItemCache updates an
 * existing item after the server has changed it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.Internal;
using FtpCtrl.IO;
using FtpCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.Internal;
using SharedUI.XTools;

namespace FtpCtrlUI.Explorer.Models
{
  /// <summary>
  /// Includes a explorer tree view that supports all remote servers.
  /// </summary>
  public sealed class TreeView : TreeViewBase<TreeView, TreeViewItem>, IDisposable
  {
    #region Fields (9)

    /// <summary>
    /// Lock held by each background Refresh search for its whole run, so only one search walks the
    /// tree at a time; a newer search waits here until the older one has returned.
    /// </summary>
    private readonly object syncReader;

    private bool _disposed;

    /// <summary>
    /// Source of the Refresh search that is running now, or null when none runs; a new Refresh
    /// cancels through it.
    /// </summary>
    private CancellationTokenSource _cts;
    private ICommand _iCopy;
    private ICommand _iCreate;
    private ICommand _iCut;
    private ICommand _iDelete;
    private ICommand _iOnDrop;
    private ICommand _iOnKeyDown;
    private ICommand _iPaste;
    private ICommand _iProperties;

    #endregion Fields
    #region Constructors (1)

    /// <summary>
    /// Constructor
    /// </summary>
    public TreeView(Explorer basemodel)
    {
      syncReader = new object();
      BaseModel = basemodel;
      // Refresh and SyncItemCache both start at Elements[0], so this root item must exist before
      // either is called.
      lock (ElementsSyncObject)
      {
        Elements.Add(new TreeViewItem(this));
      }
    }

    #endregion Constructors
    #region Properties (9)

    /// <summary>
    /// Returns the reference to the base view model.
    /// </summary>
    internal Explorer BaseModel { get; private set; }

    /// <summary>
    /// Returns the copy command.
    /// </summary>
    public override ICommand ICopy
    {
      get
      {
        // Built once and kept in the field, so every binding that reads the property gets the same
        // command instance.
        return _iCopy ?? (_iCopy = new UICommand(p =>
        {
          if (SelectedItem != null)
          {
            // Besides the path as a one-entry file drop list, the object carries the Copy effect,
            // the text "ftp" and this explorer's ID; ICut builds the same object with Move, so
            // only the effect tells them apart.
            DataObject dataObject = new DataObject();
            dataObject.SetData(DragDropEffects.Copy);
            dataObject.SetData(DataFormats.Text, "ftp");
            dataObject.SetData(BaseModel.ID);
            dataObject.SetData(DataFormats.FileDrop, new string[] { SelectedItem.Path });
            Clipboard.Clear();
            Clipboard.SetDataObject(dataObject);
          }
        }
        ));
      }
    }

    /// <summary>
    /// Returns the create file/directory command.
    /// </summary>
    public override ICommand ICreate
    {
      get
      {
        return _iCreate ?? (_iCreate = new UICommand<CreationMode>(OnCreate));
      }
    }

    /// <summary>
    /// Returns the cut command.
    /// </summary>
    public override ICommand ICut
    {
      get
      {
        return _iCut ?? (_iCut = new UICommand(p =>
        {
          if (SelectedItem != null)
          {
            DataObject dataObject = new DataObject();
            // Move is the only difference from the object built by ICopy.
            dataObject.SetData(DragDropEffects.Move);
            dataObject.SetData(DataFormats.Text, "ftp");
            dataObject.SetData(BaseModel.ID);
            dataObject.SetData(DataFormats.FileDrop, new string[] { SelectedItem.Path });
            Clipboard.Clear();
            Clipboard.SetDataObject(dataObject);
          }
        }
        ));
      }
    }

    /// <summary>
    /// Returns the delete file/directory command.
    /// </summary>
    public override ICommand IDelete
    {
      get
      {
        return _iDelete ?? (_iDelete = new UICommand(p =>
        {
          if (SelectedItem != null)
          {
            // The number 1 fills the prompt's format string because only the selected item is
            // deleted; an item without a parent passes "/" as the folder that held it.
            if (MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("explorer_delete_info"), 1), Helper.GetString("general_delete"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
              BaseModel.WindowDelete(BaseModel, BaseModel.ID, new List<string> { SelectedItem.Path }, SelectedItem.Parent != null ? SelectedItem.Parent.Path : "/");
            }
          }
        }
        ));
      }
    }

    /// <summary>
    /// Returns the handle drop function command.
    /// </summary>
    public override ICommand IOnDrop
    {
      get
      {
        return _iOnDrop ?? (_iOnDrop = new UICommand<DragEventArgs>(p =>
        {
          if (SelectedItem != null)
          {
            if (p?.Data is DataObject dataObject)
            {
              // Ctrl with Copy allowed gives a copy, and Shift with Move allowed gives a move; a
              // drop with neither key sets None, and HandleDataObject is still called with that
              // None effect.
              if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
              {
                p.Effects = DragDropEffects.Copy;
              }
              else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
              {
                p.Effects = DragDropEffects.Move;
              }
              else
              {
                p.Effects = DragDropEffects.None;
              }
              BaseModel.HandleDataObject(dataObject, SelectedItem.Path, p.Effects);
              p.Handled = true;
            }
          }
        }
        ));
      }
    }

    /// <summary>
    /// Returns the handle keydown function command.
    /// </summary>
    public override ICommand IOnKeyDown
    {
      get
      {
        return _iOnKeyDown ?? (_iOnKeyDown = new UICommand<System.Windows.Input.KeyEventArgs>(OnKeyDown));
      }
    }

    /// <summary>
    /// Returns the paste command.
    /// </summary>
    public override ICommand IPaste
    {
      get
      {
        return _iPaste ?? (_iPaste = new UICommand(p =>
        {
          if (SelectedItem != null)
          {
            BaseModel.HandleClipboard(SelectedItem.Path);
          }
        }, p =>
        {
          // Paste is enabled only while the clipboard holds a file drop list, such as the one
          // ICopy and ICut put there.
          return Clipboard.ContainsFileDropList();
        }
        ));
      }
    }

    /// <summary>
    /// Returns the properties show command.
    /// </summary>
    public override ICommand IProperties
    {
      get
      {
        return _iProperties ?? (_iProperties = new UICommand(p =>
        {
          if (SelectedItem != null)
          {
            BaseModel.WindowProperties(BaseModel, SelectedItem.CacheObject, SelectedItem.Path);
          }
        }
        ));
      }
    }

    #endregion Properties
    #region Methods (8)

    // Public Methods (2) 

    /// <summary>
    /// Disposes the object.
    /// </summary>
    public void Dispose()
    {
      if (!_disposed)
      {
        _disposed = true;
      }
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Refreshes a given full path. TreeViewItems will be created if not exists.
    /// </summary>
    /// <param name="path">The full remote path</param>
    /// <param name="callback">The callback funcion</param>
    public override void Refresh(string path, Action<CancellationToken> callback)
    {
      if (string.IsNullOrEmpty(path))
      {
        throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));
      }
      // While the explorer is listing, the call is dropped without a search and the callback never
      // runs.
      if (BaseModel.IsBusy != ListingMode.None)
      {
        return;
      }
      if (BaseModel.Cache.IsConnected)
      {
        // A running search is only asked to stop here; the new task then waits on syncReader until
        // the old one has left it.
        if (IsBusy)
        {
          _cts?.Cancel();
        }
        // The task is discarded, so the caller neither waits for the search nor sees its
        // exceptions.
        _ = Task.Factory.StartNew(() =>
        {
          lock (syncReader)
          {
            IsBusy = true;
            // The field is replaced so a later Refresh can cancel this search; it is cleared before
            // the using block disposes the source, also when the search fails, so no disposed
            // source is cancelled.
            using (CancellationTokenSource cts = _cts = new CancellationTokenSource())
            {
              try
              {
                SelectedItem = SearchItem(path, Elements[0], true, StringComparison.Ordinal, _cts.Token);
                // A cancelled search skips the callback and leaves IsBusy set, and the newer
                // search that cancelled it clears IsBusy when it finishes.
                if (!_cts.IsCancellationRequested)
                {
                  callback?.Invoke(_cts.Token);
                  IsBusy = false;
                }
              }
              finally
              {
                _cts = null;
              }
            }
          }
        }
        , CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
      }
    }

    // Internal Methods (2) 

    /// <summary>
    /// Sets the busy state of the treeview.
    /// </summary>
    internal void SetBusy(bool mode)
    {
      // Lets the owning explorer set the busy state from outside.
      IsBusy = mode;
    }

    /// <summary>
    /// Update an item by full path.
    /// </summary>
    internal void SyncItemCache(string oldPath, FDirectoryInfo directoryInfo)
    {
      if (directoryInfo != null)
      {
        // The item is looked up by its old path first and, if that fails, by the new full name, so
        // the call works whether or not the tree already shows the new path.
        TreeViewItem item = SearchItem(oldPath, Elements[0], false, StringComparison.Ordinal, CancellationToken.None) ??
                            SearchItem(directoryInfo.FullName, Elements[0], false, StringComparison.Ordinal, CancellationToken.None);
        if (item != null)
        {
          item.UpdateCache(directoryInfo);
          // The parent is sorted again because the updated item may now belong at another
          // position.
          item.Parent?.Sort(CancellationToken.None);
          // && binds tighter than ||, so children are reloaded when the item is expanded or when
          // its first child is a real item rather than null.
          if (item.IsExpanded || item.Children.Count > 0 && item.Children[0] != null)
          {
            item.Refresh(CancellationToken.None);
          }
        }
      }
    }

    // Private Methods (3) 

    /// <summary>
    /// Executes the create file/directory command.
    /// </summary>
    /// <param name="p">The parameter</param>
    private void OnCreate(CreationMode p)
    {
      if (SelectedItem != null)
      {
        bool created = false;
        string path = string.Empty;

        try
        {
          // A directory is created under the selected item, but a file is created in
          // BaseModel.CurrentPath; Folder and any other value return without a message.
          switch (p)
          {
            case CreationMode.Directory:
              {
                // The default folder name from resources goes through Helper.CheckFreeRemotePath
                // before the directory is created.
                FDirectoryInfo target = BaseModel.Cache.IO.DirectoryInfo(Helper.CheckFreeRemotePath(BaseModel.Cache, UPath.Combine(SelectedItem.Path, Helper.GetString("explorer_pre_def_new_folder"))));
                created = target.Create();
                path = target.FullName;
              }
              break;
            case CreationMode.Folder:
              return;
            case CreationMode.File:
              {
                FFileInfo target = BaseModel.Cache.IO.FileInfo(Helper.CheckFreeRemotePath(BaseModel.Cache, UPath.Combine(BaseModel.CurrentPath, Helper.GetString("explorer_pre_def_new_txt"))));
                // The empty block disposes the stream from Create at once, so only an empty file
                // is left; Refresh then reloads Exists, which decides success.
                using (target.Create())
                {
                }
                target.Refresh();
                created = target.Exists;
              }
              break;
            default:
              return;
          }
        }
        catch (ArgumentNullException)
        {
        }
        // An ArgumentNullException leaves created false, so it ends in the same error message as a
        // failed create.
        if (created)
        {
          // Only a new directory is selected afterwards; a new file gets no follow-up in this
          // tree.
          if (p == CreationMode.Directory)
          {
            SelectedItem.Refresh(CancellationToken.None);
            foreach (TreeViewItem item in SelectedItem.Children)
            {
              if (item != null)
              {
                if (item.Path == path)
                {
                  // The new child is selected and put into rename mode through Send, which waits
                  // until the change has run on the synchronization context.
                  SynchronizationContext.Send(x =>
                  {
                    item.IsSelected = true;
                    item.IsRename = true;
                  }
                  , null);
                  break;
                }
              }
            }
          }
        }
        else
        {
          _ = MessageBox.Show(Helper.GetString("error_create_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    /// <summary>
    /// Executes the handle keydown function command.
    /// </summary>
    /// <param name="p">The parameter</param>
    private void OnKeyDown(System.Windows.Input.KeyEventArgs p)
    {
      // The base handler gets the key first; the shortcuts below run only when it left the event
      // unhandled.
      base.IOnKeyDown.Execute(p);
      if (!p.Handled)
      {
        // While renaming, keys belong to the edit box, so shortcuts are skipped; without a
        // selection there is nothing to refresh or paste into, so they are skipped too.
        if (SelectedItem != null && !SelectedItem.IsRename)
        {
          // REFRESH
          if (p.Key == Key.F5)
          {
            // F5 reloads only the selected item, not the whole tree.
            SelectedItem.Refresh(CancellationToken.None);
            p.Handled = true;
          }
          // COPY
          else if (p.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
          {
            ICopy.Execute(null);
            p.Handled = true;
          }
          // PASTE
          else if (p.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
          {
            // Ctrl+V calls HandleClipboard directly, so IPaste's clipboard check does not apply to
            // this shortcut.
            BaseModel.HandleClipboard(SelectedItem.Path);
            p.Handled = true;
          }
          // CUT
          else if (p.Key == Key.X && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
          {
            ICut.Execute(null);
            p.Handled = true;
          }
        }
      }
    }

    #endregion Methods
  }
}
