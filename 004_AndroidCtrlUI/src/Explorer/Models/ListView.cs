/*
 * Lists a remote Android directory, or the device's mount points, and offers the file commands for
 * it: clipboard, drag and drop, create, delete, edit, install, tar, navigation and properties.
 * Refresh does the listing on a background task. A newer Refresh cancels the older listing through
 * the shared _cts field, and the syncReader lock makes it wait until the older one has finished.
 * Items are added under ElementsSyncObject, while selection changes go through
 * SynchronizationContext.Send. Each command is built on first use and cached in its field, and
 * most of them pass their work on to the owning Explorer in BaseModel.
 */
using AndroidCtrl;
using AndroidCtrl.ADB.Device;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.XTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AndroidCtrlUI.Explorer.Models
{
  public sealed class ListView : ListViewBase<ListView, ListViewItem>, IDisposable
  {
    private bool _disposed;
    /// <summary>
    /// Source of the listing that is running now; it is set when a listing starts and is null
    /// between listings.
    /// </summary>
    private CancellationTokenSource _cts;
    private ICommand _iCopy;
    private ICommand _iCreate;
    private ICommand _iCut;
    private ICommand _iDelete;
    private ICommand _iEdit;
    private ICommand _iEditAs;
    private ICommand _iInstall;
    private ICommand _iOnDrop;
    private ICommand _iOnKeyDown;
    private ICommand _iOnMouseDown;
    private ICommand _iOpen;
    private ICommand _iPaste;
    private ICommand _iProperties;
    private ICommand _iTarCreate;
    private ICommand _iTarExtract;
    /// <summary>
    /// Held for the whole of one listing, so two Refresh tasks never fill Elements at the same
    /// time.
    /// </summary>
    private readonly object syncReader = new object();

    public ListView(Explorer basemodel) => this.BaseModel = basemodel;

    /// <summary>
    /// Only the first call cancels a running listing; the source itself is disposed by that
    /// listing's finally block, not here.
    /// </summary>
    public void Dispose()
    {
      if (!this._disposed)
      {
        this._disposed = true;
        try
        {
          // With no listing running the null source counts as already cancelled, so nothing
          // happens; ObjectDisposedException is caught because the listing can dispose the source
          // between this check and Cancel.
          if (!(this._cts?.IsCancellationRequested ?? true))
            this._cts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
      }
      GC.SuppressFinalize(this);
    }

    public override void Refresh() => this.Refresh(this.BaseModel.CurrentPath, null);

    /// <summary>
    /// Returns at once; the listing runs on the default scheduler, and the callback runs on that
    /// background thread with the listing's token, only after a listing that was not cancelled has
    /// been sorted.
    /// </summary>
    public override void Refresh(string path, Action<CancellationToken> callback)
    {
      if (string.IsNullOrEmpty(path))
        throw ExFactory.ArgumentNullOrEmpty(nameof (path), typeof (string));
      // Cancelling makes the older task's loop break and leave syncReader, and only then can the
      // new task below enter it.
      if (this.IsBusy)
        this._cts?.Cancel();
      Task.Factory.StartNew(() =>
      {
        lock (this.syncReader)
        {
          this.IsBusy = true;
          this.FilesCount = 0;
          this.FoldersCount = 0;
          lock (this.ElementsSyncObject)
            this.Elements.Clear();
          // Send blocks until the UI thread has cleared the selection, so no selected item refers
          // to an element that was just removed.
          this.SynchronizationContext.Send(x =>
          {
            this.SelectedItem = null;
            this.SelectedItems.Clear();
          }, null);
          CancellationTokenSource ct;
          // The local ct keeps this listing's source, so finally can still check and dispose it
          // after the field has been set to null.
          this._cts = ct = new CancellationTokenSource();
          try
          {
            // The pseudo path "[Device]" lists mount points instead of a directory and leaves both
            // counters at zero.
            if (path == "[Device]")
            {
              foreach (AMountPointInfo info in this.BaseModel.Cache.Device.IO.GetMountPoints())
              {
                if (this._cts.IsCancellationRequested)
                  break;
                lock (this.ElementsSyncObject)
                  this.Elements.Add(new ListViewItem(info, this));
              }
            }
            else
            {
              // The token is passed to the enumeration as well, so a cancel can stop it while it
              // runs; null entries and entries that are neither directories nor files are skipped.
              foreach (AFileSystemInfo fileSystemInfo in this.BaseModel.Cache.Device.IO.DirectoryInfo(path).GetFileSystemInfos(this._cts.Token))
              {
                if (this._cts.IsCancellationRequested)
                  break;
                if (fileSystemInfo != null)
                {
                  if (fileSystemInfo is ADirectoryInfo dirInfo)
                  {
                    ++this.FoldersCount;
                    lock (this.ElementsSyncObject)
                      this.Elements.Add(new ListViewItem(dirInfo, this));
                  }
                  else if (fileSystemInfo is AFileInfo fileInfo)
                  {
                    ++this.FilesCount;
                    lock (this.ElementsSyncObject)
                      this.Elements.Add(new ListViewItem(fileInfo, this));
                  }
                }
              }
            }
            // A cancelled listing skips sorting, the location update and the callback. The
            // location shown is BaseModel.CurrentPath, not the path argument.
            if (!this._cts.IsCancellationRequested)
            {
              this.Sort(this._cts.Token);
              this.SynchronizationContext.Send(x => this.BaseModel.InfoBar?.UpdateLocation(this.BaseModel.CurrentPath), null);
              callback?.Invoke(this._cts.Token);
              this.IsBusy = false;
            }
          }
          finally
          {
            // The field is cleared here, also when the listing throws, so a later Refresh never
            // cancels a disposed source; a listing that throws clears the busy state too, while a
            // cancelled one leaves it to the newer refresh.
            this._cts = null;
            if (!ct.IsCancellationRequested)
              this.IsBusy = false;
            ct?.Dispose();
          }
        }
      }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
    }

    internal Explorer BaseModel { get; private set; }

    /// <summary>
    /// Used after a directory has changed its path. The item is found by its old path or its new
    /// full name.
    /// </summary>
    internal void SyncItemCache(string oldPath, ADirectoryInfo directoryInfo)
    {
      if (directoryInfo == null)
        return;
      ListViewItem[] matches = this.Elements.Where(e => e.Path == oldPath || e.Path == directoryInfo.FullName).ToArray();
      // Exactly one match is needed: with none the directory is not listed, and with two both the
      // old and the new path are present, so the list is left as it is.
      if (matches.Length != 1)
        return;
      matches[0].UpdateCache(directoryInfo);
      this.Sort();
    }

    /// <summary>
    /// Puts the Copy effect, the "android" text marker, the device and the selected paths as a file
    /// drop list on the clipboard; ICut below differs only in putting Move instead.
    /// </summary>
    public override ICommand ICopy => this._iCopy ?? (this._iCopy = new UICommand(p =>
    {
      DataObject dataObject = new DataObject();
      dataObject.SetData(DragDropEffects.Copy);
      dataObject.SetData(DataFormats.Text, "android");
      dataObject.SetData((DeviceInfo) this.BaseModel.Device);
      dataObject.SetData(DataFormats.FileDrop, this.SelectedItems.Select(e => e.Path).ToArray());
      Clipboard.Clear();
      Clipboard.SetDataObject(dataObject);
    }));

    public override ICommand ICreate => this._iCreate ?? (this._iCreate = new UICommand<CreationMode>(this.CreateItem));

    public override ICommand ICut => this._iCut ?? (this._iCut = new UICommand(p =>
    {
      DataObject dataObject = new DataObject();
      dataObject.SetData(DragDropEffects.Move);
      dataObject.SetData(DataFormats.Text, "android");
      dataObject.SetData((DeviceInfo) this.BaseModel.Device);
      dataObject.SetData(DataFormats.FileDrop, this.SelectedItems.Select(e => e.Path).ToArray());
      Clipboard.Clear();
      Clipboard.SetDataObject(dataObject);
    }));

    public override ICommand IDelete => this._iDelete ?? (this._iDelete = new UICommand(p =>
    {
      IList<ListViewItem> selectedItems = this.SelectedItems;
      // Asks with the number of selected items and Yes as the default button; with nothing
      // selected, or any answer but Yes, nothing is deleted.
      if (selectedItems.Count <= 0 || MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("explorer_delete_info"), selectedItems.Count), Helper.GetString("general_delete"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) != MessageBoxResult.Yes)
        return;
      this.BaseModel.WindowDelete(this.BaseModel, this.BaseModel.Device, selectedItems.Select(e => e.Path).ToList(), this.BaseModel.UseMediaScanner, this.BaseModel.CurrentPath);
    }));

    /// <summary>
    /// IEdit and IEditAs differ only in the last argument given to WindowEdit, false here and true
    /// for IEditAs.
    /// </summary>
    public ICommand IEdit => this._iEdit ?? (this._iEdit = new UICommand<AFileInfo>(p =>
    {
      if (p == null)
        return;
      this.BaseModel.WindowEdit(this.BaseModel, p, false);
    }));

    public ICommand IEditAs => this._iEditAs ?? (this._iEditAs = new UICommand<AFileInfo>(p =>
    {
      if (p == null)
        return;
      this.BaseModel.WindowEdit(this.BaseModel, p, true);
    }));

    /// <summary>
    /// The command can only run when the selected item's name ends in ".apk" in any letter case;
    /// the install keeps the app's data.
    /// </summary>
    public ICommand IInstall => this._iInstall ?? (this._iInstall = new UICommandSemiAsync(async p =>
    {
      // With no selection showError stays false and nothing is shown. A non-apk selection sets
      // it. For an apk it is set when InstallAsync returns false.
      bool showError = this.SelectedItem != null;
      if (showError && !(showError = !this.SelectedItem.Name.EndsWith(".apk", StringComparison.OrdinalIgnoreCase)))
        showError = !await this.BaseModel.Cache.Device.Manager.PackageManager.InstallAsync(this.SelectedItem.Path, PackageInstallArgs.KeepData).ConfigureAwait(false);
      if (!showError)
        return;
      MessageBox.Show(Helper.GetString("error_apkinstaller_install"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Hand);
    }, p => this.SelectedItem?.Name.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) ?? false));

    /// <summary>
    /// Ctrl wins over Shift: with Copy and Move both allowed and both keys held, the drop is a
    /// copy. With neither key held the effect is None, but HandleDataObject is still called with
    /// that effect. The target is the selected item's path, or the current directory when nothing
    /// is selected.
    /// </summary>
    public override ICommand IOnDrop => this._iOnDrop ?? (this._iOnDrop = new UICommand<DragEventArgs>(p =>
    {
      if (!(p?.Data is DataObject dataObject))
        return;
      if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
        p.Effects = DragDropEffects.Copy;
      else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
        p.Effects = DragDropEffects.Move;
      else
        p.Effects = DragDropEffects.None;
      this.BaseModel.HandleDataObject(dataObject, this.SelectedItem == null ? this.BaseModel.CurrentPath : this.SelectedItem.Path, p.Effects);
      p.Handled = true;
    }));

    public override ICommand IOnKeyDown => this._iOnKeyDown ?? (this._iOnKeyDown = new UICommand<KeyEventArgs>(this.HandleKeyDown));

    /// <summary>
    /// The base handler runs first; mouse button XButton1 goes back in the address bar's history
    /// and XButton2 goes forward.
    /// </summary>
    public override ICommand IOnMouseDown => this._iOnMouseDown ?? (this._iOnMouseDown = new UICommand<MouseButtonEventArgs>(p =>
    {
      base.IOnMouseDown.Execute(p);
      if (p.XButton1 == MouseButtonState.Pressed)
      {
        this.BaseModel.AddressBar.Navigate(NavigationDirection.Back);
        p.Handled = true;
      }
      else if (p.XButton2 == MouseButtonState.Pressed)
      {
        this.BaseModel.AddressBar.Navigate(NavigationDirection.Forward);
        p.Handled = true;
      }
    }));

    /// <summary>
    /// Only folders, links, folders without access and mount points are opened, by navigating to
    /// them; a plain file or an item being renamed does nothing.
    /// </summary>
    public override ICommand IOpen => this._iOpen ?? (this._iOpen = new UICommand(p =>
    {
      if (this.SelectedItem == null || this.SelectedItem.IsRename)
        return;
      switch (this.SelectedItem.ID)
      {
        case ElementType.FileLink:
        case ElementType.FolderLink:
        case ElementType.BrokenLink:
        case ElementType.Folder:
        case ElementType.DirectoryNoAccess:
        case ElementType.MountPoint:
        case ElementType.MountPointVirtual:
          this.BaseModel.NavigateTo(this.SelectedItem.Path);
          break;
      }
    }));

    /// <summary>
    /// Pastes into the given path, or the current directory when it is null; the command is enabled
    /// only while the clipboard holds a file drop list.
    /// </summary>
    public override ICommand IPaste => this._iPaste ?? (this._iPaste = new UICommand<string>(p => this.BaseModel.HandleClipboard(p ?? this.BaseModel.CurrentPath), p => Clipboard.ContainsFileDropList()));

    /// <summary>
    /// With no parameter the properties shown are those of the current directory.
    /// </summary>
    public override ICommand IProperties => this._iProperties ?? (this._iProperties = new UICommand<object>(p => this.BaseModel.WindowProperties(this.BaseModel, p ?? this.BaseModel.Cache.Device.IO.DirectoryInfo(this.BaseModel.CurrentPath), this.BaseModel.CurrentPath)));

    /// <summary>
    /// One selected item is archived by its own type and path. Several become one Folder entry for
    /// the current directory with the selected names, and an empty selection returns. The command
    /// is enabled only when the cache uses BusyBox.
    /// </summary>
    public ICommand ITarCreate => this._iTarCreate ?? (this._iTarCreate = new UICommand<CompressionTar>(p =>
    {
      IList<ListViewItem> selectedItems = this.SelectedItems;
      List<TarItem> tarItemList = new List<TarItem>();
      if (selectedItems.Count == 1)
      {
        tarItemList.Add(new TarItem(selectedItems[0].ID, selectedItems[0].Path, p));
      }
      else
      {
        if (selectedItems.Count <= 1)
          return;
        tarItemList.Add(new TarItem(ElementType.Folder, this.BaseModel.CurrentPath, p, selectedItems.Select(e => e.Name).ToList()));
      }
      if (tarItemList.Count <= 0)
        return;
      this.BaseModel.WindowTar(this.BaseModel, this.BaseModel.Device, tarItemList, true, this.BaseModel.UseMediaScanner, this.BaseModel.CurrentPath);
    }, p => this.BaseModel.Cache?.UseBusyBox ?? false));

    public ICommand ITarExtract => this._iTarExtract ?? (this._iTarExtract = new UICommand(p =>
    {
      List<TarItem> tarItemList = new List<TarItem>();
      foreach (ListViewItem selectedItem in this.SelectedItems)
      {
        // The pattern is not anchored, so ".tar" with an optional bz2, gz, lz or xz suffix
        // anywhere in the path counts, as in /sdcard/a.tar.gz.
        if (Regex.IsMatch(selectedItem.Path, "\\.tar(\\.(bz2|gz|lz|xz))?"))
          tarItemList.Add(new TarItem(selectedItem.Path));
      }
      if (tarItemList.Count <= 0)
        return;
      this.BaseModel.WindowTar(this.BaseModel, this.BaseModel.Device, tarItemList, false, this.BaseModel.UseMediaScanner, this.BaseModel.CurrentPath);
    }, p => this.BaseModel.Cache?.UseBusyBox ?? false));

    /// <summary>
    /// Creates a new folder or empty text file in the current directory, named from the resource
    /// string after a check with Helper.CheckFreeRemotePath. CreationMode.File and unknown modes
    /// return without creating or showing anything.
    /// </summary>
    private void CreateItem(CreationMode p)
    {
      bool created = false;
      string path = string.Empty;
      try
      {
        switch (p)
        {
          case CreationMode.Folder:
            ADirectoryInfo aDirectoryInfo = this.BaseModel.Cache.Device.IO.DirectoryInfo(Helper.CheckFreeRemotePath(this.BaseModel.Cache, UPath.Combine(this.BaseModel.CurrentPath, Helper.GetString("explorer_pre_def_new_folder"))));
            created = aDirectoryInfo.Create();
            path = aDirectoryInfo.FullName;
            break;
          case CreationMode.File:
            return;
          case CreationMode.TextDoc:
            AFileInfo aFileInfo = this.BaseModel.Cache.Device.IO.FileInfo(Helper.CheckFreeRemotePath(this.BaseModel.Cache, UPath.Combine(this.BaseModel.CurrentPath, Helper.GetString("explorer_pre_def_new_txt"))));
            // The stream returned by Create is disposed at once; Refresh then re-reads the file so
            // Exists tells whether it was really made.
            using (aFileInfo.Create())
            {
            }
            aFileInfo.Refresh();
            created = aFileInfo.Exists;
            path = aFileInfo.FullName;
            break;
          default:
            return;
        }
      }
      catch (ArgumentNullException)
      {
      }
      catch (IOException)
      {
      }
      // An ArgumentNullException or IOException above leaves created false and shows the error
      // box. On success the list is reloaded, and the callback selects the new item on the UI
      // thread and puts it into rename mode.
      if (created)
        this.Refresh(this.BaseModel.CurrentPath, c =>
        {
          foreach (ListViewItem element in this.Elements)
          {
            if (c.IsCancellationRequested)
              break;
            if (element.Path == path)
            {
              this.SynchronizationContext.Send(x =>
              {
                element.IsSelected = true;
                element.IsRename = true;
              }, null);
              break;
            }
          }
        });
      else
        MessageBox.Show(Helper.GetString("error_create_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Hand);
    }

    private void HandleKeyDown(KeyEventArgs p)
    {
      // The base handler gets the key first. Anything it handled, or any key press while an item
      // is being renamed, ends handling here; with nothing selected the keys below still work.
      base.IOnKeyDown.Execute(p);
      if (p.Handled || (this.SelectedItem?.IsRename ?? false))
        return;
      // F5 reloads the current directory and Return opens the selected item; both mark the key as
      // handled.
      switch (p.Key)
      {
        case Key.F5:
          this.Refresh();
          p.Handled = true;
          return;
        case Key.Return:
          this.IOpen.Execute(null);
          p.Handled = true;
          return;
        default:
          // Without Ctrl held the remaining keys are left unhandled.
          if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            break;
          switch (p.Key)
          {
            case Key.A:
              // IsSelecting is true while every item is flagged, and the change is raised once
              // afterwards through OnSelectionChanged.
              this.IsSelecting = true;
              foreach (ListViewItem element in this.Elements)
                element.IsSelected = true;
              this.IsSelecting = false;
              this.OnSelectionChanged();
              p.Handled = true;
              return;
            case Key.C:
              this.ICopy.Execute(null);
              p.Handled = true;
              return;
            case Key.V:
              // Ctrl+V pastes into the current directory directly, so the clipboard check of
              // IPaste's CanExecute is not made here.
              this.BaseModel.HandleClipboard(this.BaseModel.CurrentPath);
              p.Handled = true;
              return;
            case Key.X:
              this.ICut.Execute(null);
              p.Handled = true;
              return;
            default:
              return;
          }
      }
    }
  }
}
