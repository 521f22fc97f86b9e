/*
 * Represents one entry of the Android explorer list view. Each constructor wraps one directory,
 * file or mount-point info object, and most properties answer from whichever of those fields is
 * set. The context menu is built from the entry's ID and from whether the device cache uses
 * BusyBox, and its commands come from the owning root model. Renaming is a two-step process:
 * setting IsRename opens a text buffer that Name then reads and writes, and RenameSave applies
 * that buffer to the device, refreshes the info object, re-sorts the list and, for directories,
 * syncs the tree view. Sorting extends the base comparison with mount-point sizes, permission,
 * owner, group, inode and symlink columns, and a mouse move on a selected entry can start a drag
 * of every selected path.
 */
using AndroidCtrl;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Models;
using AndroidCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.XTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ListView = AndroidCtrlUI.Explorer.Models.ListView;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using XListViewItem = SharedUI.Explorer.Base.ListViewItemBase<AndroidCtrlUI.Explorer.Models.ListViewItem, AndroidCtrlUI.Explorer.Models.ListView>;

namespace AndroidCtrlUI.Explorer.Models
{
    /// <summary>
    ///     A <see cref="ListView"/> item.
    /// </summary>
    /// <seealso cref="XListViewItem"/>
    public sealed class ListViewItem : XListViewItem
    {
        #region Variables

        /// <summary>
        /// Text being edited during a rename. It is filled with the current name when renaming
        /// starts and emptied when renaming ends, and Name returns it while IsRename is true.
        /// </summary>
        private string _editName;
        /// <summary>
        /// Backing flag for IsRename; the setter only changes it for directory and file entries.
        /// </summary>
        private bool _isRename;

        /// <summary>
        /// Backing info objects. Each constructor sets just one of these, and the properties below
        /// test them in a fixed order to decide which one supplies the value.
        /// </summary>
        private AFileInfo _fi;
        private ADirectoryInfo _di;
        private AMountPointInfo _mpi;

        /// <summary>
        /// Created on first access of IOnMouseMove and reused afterwards.
        /// </summary>
        private ICommand _iOnMouseMove;

        #endregion Variables

        /// <summary>
        ///     Create a instance of the <see cref="ListViewItem"/> class in the <see cref="ADirectoryInfo"/> mode.
        /// </summary>
        /// <param name="directoryInfo">Information about a directory item.</param>
        /// <param name="rootmodel">Root data model.</param>
        /// <exception cref="ArgumentNullException">The directoryInfo is null.</exception>
        public ListViewItem(ADirectoryInfo directoryInfo, ListView rootmodel) : base(rootmodel)
        {
            // The entry type comes from the directory's cache entry and is cast to ElementType, so
            // the cache ID must match an ElementType member.
            _di = directoryInfo ?? throw ExFactory.ArgumentNull(nameof(directoryInfo), typeof(ADirectoryInfo));
            ID = (ElementType)_di.GetCache().ID;
        }

        /// <summary>
        ///     Create a instance of the <see cref="ListViewItem"/> class in the <see cref="AFileInfo"/> mode.
        /// </summary>
        /// <param name="fileInfo">Information about a file item.</param>
        /// <param name="rootmodel">Root data model.</param>
        /// <exception cref="ArgumentNullException">The fileInfo is null.</exception>
        public ListViewItem(AFileInfo fileInfo, ListView rootmodel) : base(rootmodel)
        {
            // As with directories, the file's cache entry decides whether this is a plain file, an
            // error file or another type.
            _fi = fileInfo ?? throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(AFileInfo));
            ID = (ElementType)_fi.GetCache().ID;
        }

        /// <summary>
        ///     Create a instance of the <see cref="ListViewItem"/> class in the <see cref="AMountPointInfo"/> mode.
        /// </summary>
        /// <param name="mountPointInfo">Information about a mount point item.</param>
        /// <param name="rootmodel">Root data model.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="mountPointInfo"/> is null.</exception>
        public ListViewItem(AMountPointInfo mountPointInfo, ListView rootmodel) : base(rootmodel)
        {
            // Mount points get a fixed ID instead of one read from a cache; a null argument still
            // throws, so no instance is created.
            ID = ElementType.MountPoint;
            _mpi = mountPointInfo ?? throw ExFactory.ArgumentNull(nameof(mountPointInfo), typeof(AMountPointInfo));
        }

        #region ListViewItem

        /// <summary>
        ///     The cache object.
        /// </summary>
        public object CacheObject =>
            _di is not null ? _di :
            _fi is not null ? _fi :
            _mpi is not null ? _mpi :
                              (object?)null;

        /// <summary>
        ///     Gets a collection of context menu items.
        /// </summary>
        public override IEnumerable<object> ContextMenu
        {
            // This is an iterator, so a fresh set of menu items is built every time the menu is
            // enumerated. Sections are separated by Separator objects.
            get
            {
                // Counts the items in the open/edit group so that a separator follows only when at
                // least one of them was yielded.
                var openGroupCount = 0;
                // Every icon in the menu is 16 by 16.
                const int h = 16;
                const int w = h;

                // Open is offered for every entry that can be browsed into, including mount points
                // and directory links.
                if (ID is ElementType.Directory or ElementType.DirectoryNoAccess or ElementType.MountPoint or ElementType.MountPointVirtual or ElementType.DirectoryLink)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.IOpen,
                        Header = Helper.GetString("explorer_contextitem_open")
                    };
                    openGroupCount++;
                }

                if (ID is ElementType.File or ElementType.FileError)
                {
                    // The name is upper-cased before the ordinal suffix test, so "app.apk" becomes
                    // "APP.APK" and matches. A null Name gives false, so no install entry is
                    // added.
                    if (Name?.ToUpperInvariant().EndsWith(".APK", StringComparison.Ordinal) ?? false)
                    {
                        yield return new MenuItem
                        {
                            Command = RootModel.IInstall,
                            Header = Helper.GetString("explorer_contextitem_install_apk")
                        };
                        openGroupCount++;
                    }
                    // Edit and Edit as receive the wrapped info object as their parameter rather
                    // than the path.
                    yield return new MenuItem
                    {
                        Command = RootModel.IEdit,
                        CommandParameter = CacheObject,
                        Header = Helper.GetString("general_edit")
                    };
                    openGroupCount++;
                    yield return new MenuItem
                    {
                        Command = RootModel.IEditAs,
                        CommandParameter = CacheObject,
                        Header = Helper.GetString("explorer_contextitem_editas")
                    };
                    openGroupCount++;
                }

                if (openGroupCount > 0)
                {
                    yield return new Separator();
                }

                // Cut is limited to real directories and files; mount points and links cannot be
                // cut.
                if (ID is ElementType.Directory or ElementType.DirectoryNoAccess or ElementType.File or ElementType.FileError)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.ICut,
                        Header = Helper.GetString("general_cut"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Source = Helper.GetImage(nameof(SharedUI), "ui/cut.ico"),
                            Width = w
                        }
                    };
                }

                // Copy and Paste also cover mount points and directory links. Paste passes this
                // entry's Path as its target.
                if (ID is ElementType.Directory or ElementType.DirectoryNoAccess or ElementType.File or ElementType.FileError or ElementType.MountPoint or ElementType.DirectoryLink)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.ICopy,
                        Header = Helper.GetString("general_copy"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Source = Helper.GetImage(nameof(SharedUI), "ui/copy.ico"),
                            Width = w
                        }
                    };
                    yield return new MenuItem
                    {
                        Command = RootModel.IPaste,
                        CommandParameter = Path,
                        Header = Helper.GetString("general_paste"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Source = Helper.GetImage(nameof(SharedUI), "ui/paste.ico"),
                            Width = w
                        }
                    };
                    yield return new Separator();
                }

                // Archive entries appear only when the device cache reports BusyBox use; a missing
                // cache counts as false.
                if (RootModel.BaseModel.Cache?.UseBusyBox ?? false)
                {
                    if (ID is ElementType.Directory or ElementType.DirectoryNoAccess or ElementType.File or ElementType.FileError)
                    {
                        var tar = new MenuItem
                        {
                            Header = Helper.GetString("explorer_contextitem_tar_create"),
                            Icon = new System.Windows.Controls.Image
                            {
                                Height = h,
                                Source = Helper.GetImage("UI/tar.ico"),
                                Width = w
                            }
                        };
                        // A disabled first entry serves as a caption for the compression choices
                        // below it.
                        tar.Items.Add(new MenuItem
                        {
                            IsEnabled = false,
                            Header = Helper.GetString("explorer_contextitem_tar_compression")
                        });
                        // One submenu entry per CompressionTar value. Its header key is the prefix
                        // joined with the value's name, and the value itself is the command
                        // parameter.
                        foreach (CompressionTar ct in Enum.GetValues(typeof(CompressionTar)))
                        {
                            tar.Items.Add(new MenuItem
                            {
                                Command = RootModel.ITarCreate,
                                CommandParameter = ct,
                                Header = Helper.GetString("explorer_contextitem_tar_compression_", ct.ToString())
                            });
                        }
                        yield return tar;
                        // Case-insensitive test for a ".tar" name with an optional ".bz2", ".gz",
                        // ".lz" or ".xz" suffix, so "Backup.TAR.gz" matches and gets an extract
                        // entry.
                        if (Regex.IsMatch(Name, "\\.tar(\\.(bz2|gz|lz|xz))?", RegexOptions.IgnoreCase))
                        {
                            yield return new MenuItem
                            {
                                Command = RootModel.ITarExtract,
                                Header = Helper.GetString("explorer_contextitem_tar_extract"),
                                Icon = new System.Windows.Controls.Image
                                {
                                    Height = h,
                                    Source = Helper.GetImage("UI/tar.ico"),
                                    Width = w
                                }
                            };
                        }
                        yield return new Separator();
                    }
                }

                // The shortcut entry is shown for every type except virtual mount points, but it
                // is always created disabled.
                if (ID is not ElementType.MountPointVirtual)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.ICreate,
                        CommandParameter = CreationMode.Shortcut,
                        Header = Helper.GetString("explorer_contextitem_createshortcut"),
                        IsEnabled = false
                    };
                }

                // Delete and Rename are limited to real directories and files. Rename uses this
                // entry's own IRename command, not one from the root model.
                if (ID is ElementType.Directory or ElementType.DirectoryNoAccess or ElementType.File or ElementType.FileError)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.IDelete,
                        Header = Helper.GetString("general_delete"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Source = Helper.GetImage(nameof(SharedUI), "ui/delete.ico"),
                            Width = w
                        }
                    };
                    yield return new MenuItem
                    {
                        Command = IRename,
                        Header = Helper.GetString("explorer_contextitem_rename"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Source = Helper.GetImage(nameof(SharedUI), "ui/rename.ico"),
                            Width = w
                        }
                    };
                }
                // Properties always comes last, after a separator, and receives the wrapped info
                // object.
                yield return new Separator();
                yield return new MenuItem
                {
                    Command = RootModel.IProperties,
                    CommandParameter = CacheObject,
                    Header = Helper.GetString("explorer_contextitem_properties"),
                };
            }
        }

        /// <summary>
        ///     Get or set the rename flag.
        /// </summary>
        public override bool IsRename
        {
            get
            {
                return _isRename;
            }

            // Requests for other entry types, such as mount points or links, are ignored without
            // raising a change.
            set
            {
                if (ID is ElementType.Directory or ElementType.DirectoryNoAccess or ElementType.File or ElementType.FileError)
                {
                    if (_isRename != value)
                    {
                        // The buffer is set before the flag changes; at this point Name still
                        // returns the real name, which is then copied into the buffer.
                        _editName = value ? Name : string.Empty;
                        _isRename = value;
                        OnPropertyChanged(nameof(IsRename));
                    }
                }
            }
        }

        /// <summary>
        ///     Returns the creation time of the item.
        /// </summary>
        public override DateTime CreationTime =>
            _di is not null ? _di.LastWriteTime :
            _fi is not null ? _fi.LastWriteTime :
                              new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Group, INode, Owner and Permission come only from file or directory info; mount points
        /// give null or 0.
        /// </summary>
        public string Group =>
            _di is not null ? _di.Group :
            _fi is not null ? _fi.Group :
                              (string?)null;

        public ulong INode =>
            _di is not null ? _di.INode :
            _fi is not null ? _fi.INode :
                              0;

        /// <summary>
        ///     Returns the last access time of the item.
        /// </summary>
        public override DateTime LastAccessTime =>
            _fi is not null ? _fi.LastAccessTime :
            _di is not null ? _di.LastAccessTime :
                              new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        ///     Returns the last write time of the item.
        /// </summary>
        public override DateTime LastWriteTime =>
            _fi is not null ? _fi.LastWriteTime :
            _di is not null ? _di.LastWriteTime :
                              new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        ///     Returns the caption of the item.
        /// </summary>
        public override string Name
        {
            // While renaming, the getter returns the edit buffer, so the bound text box shows the
            // typed text. Otherwise a mount point shows its root directory, and an entry with no
            // info object shows an empty string.
            get
            {
                if (IsRename)
                {
                    return _editName;
                }
                return
                    _di is not null ? _di.Name :
                    _fi is not null ? _fi.Name :
                    _mpi is not null ? _mpi.RootDirectory :
                                      string.Empty;
            }

            // Writes only to the edit buffer and never touches the device; RenameSave applies it.
            // A change notification is raised only when the text actually differs.
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string? Owner =>
            _di is not null ? _di.Owner :
            _fi is not null ? _fi.Owner :
                              (string?)null;

        /// <summary>
        /// For a mount point the root directory acts as the path, which is also what Paste receives
        /// as its target.
        /// </summary>
        public override string? Path =>
            _di is not null ? _di.FullName :
            _fi is not null ? _fi.FullName :
            _mpi is not null ? _mpi.RootDirectory :
                              (string?)null;

        public string? Permission =>
            _di is not null ? _di.Permission :
            _fi is not null ? _fi.Permission :
                              (string?)null;

        /// <summary>
        /// Directories report -1 because no size is taken from directory info; mount points report
        /// their total size.
        /// </summary>
        public override long Size =>
            _fi is not null ? _fi.Size :
            _mpi is not null ? _mpi.TotalSize :
                               -1;
            
        public override string SymPath =>
            _di is not null ? _di.SymbolicPath :
            _fi is not null ? _fi.SymbolicPath :
                               (string?)null;

        /// <summary>
        /// Mount points have no type string of their own, so the enum name of ID is shown instead,
        /// for example "MountPoint".
        /// </summary>
        public override string Type =>
            _di is not null ? _di.Type :
            _fi is not null ? _fi.Type :
            _mpi is not null ? ID.ToString() :
                              (string?)null;

        /// <summary>
        /// SizeFree, SizeUse and SizeUsed come only from mount-point info and are 0 for files and
        /// directories.
        /// </summary>
        public override long SizeFree => _mpi?.TotalFreeSpace ?? 0;

        public override int SizeUse => _mpi?.Usage ?? 0;

        public long SizeUsed => _mpi?.TotalUsedSize ?? 0;

        /// <summary>
        ///     Rename process of the model.
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        public override bool RenameSave()
        {
            // Returns false when no rename is in progress.
            if (IsRename)
            {
                // An unchanged name ends rename mode and counts as success without calling the
                // device.
                var equal = false;
                if (ID is ElementType.File or ElementType.FileError)
                {
                    equal = _fi!.Name == _editName;
                }
                else if (ID is ElementType.Directory or ElementType.DirectoryNoAccess)
                {
                    equal = _di!.Name == _editName;
                }

                if (equal)
                {
                    IsRename = false;
                    return true;
                }

                // Empty names are rejected, as are names containing a backslash, slash, asterisk
                // or double quote; for example "a/b" fails. In these cases the method returns
                // false and rename mode stays on, so the user can correct the text.
                if (!string.IsNullOrEmpty(_editName))
                {
                    if (!Regex.IsMatch(_editName, "(\\\\|\\/|\\*|\\\")", RegexOptions.Singleline))
                    {
                        if (ID is ElementType.File or ElementType.FileError)
                        {
                            // On success the info object is refreshed so that Name and Path show
                            // the new state. Rename mode then ends, bindings are notified, and the
                            // list is re-sorted because the new name may change the order.
                            if (_fi!.Rename(_editName))
                            {
                                _fi.Refresh();
                                IsRename = false;
                                NotifyUI();
                                RootModel.Sort();
                                return true;
                            }
                        }
                        else if (ID is ElementType.Directory or ElementType.DirectoryNoAccess)
                        {
                            // The old full path is captured before renaming, because FullName
                            // changes afterwards and the tree view needs the old path to find its
                            // stale node.
                            var path = _di!.FullName;
                            if (_di.Rename(_editName))
                            {
                                _di.Refresh();
                                IsRename = false;
                                NotifyUI();
                                RootModel.Sort();
                                RootModel.BaseModel.TreeView.SyncItemCache(path, _di);
                                return true;
                            }
                        }
                    }
                }
            }
            // A failed rename also leaves rename mode and the buffer unchanged.
            return false;
        }

        /// <summary>
        /// Occurs when the mouse is moved over the item.
        /// </summary>
        public override ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(OnMouseMove);

        /// <summary>
        ///     Notification of the model of new data.
        /// </summary>
        protected override void NotifyUI()
        {
            // After the base notifications, these raise changes for the properties declared only
            // in this class.
            base.NotifyUI();
            OnPropertyChanged(nameof(Group));
            OnPropertyChanged(nameof(INode));
            OnPropertyChanged(nameof(Owner));
            OnPropertyChanged(nameof(Permission));
            OnPropertyChanged(nameof(SizeUsed));
        }

        /// <summary>
        ///     Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="item">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public override int CompareTo(ListViewItem? item)
        {
            // A null item sorts before this one.
            if (item is null)
            {
                return 1;
            }

            // The base comparison decides first. Only when it returns 0 is the sort column checked
            // against the columns this class adds; any other sort type keeps 0.
            var ret = base.CompareTo(item);
            if (ret == 0)
            {
                switch (RootModel.SortType)
                {
                    case SortType.SizeFree:
                        return SizeFree.CompareTo(item.SizeFree);

                    case SortType.SizeUse:
                        return SizeUse.CompareTo(item.SizeUse);

                    case SortType.SizeUsed:
                        return SizeUsed.CompareTo(item.SizeUsed);

                    case SortType.Permission:
                        // String columns are compared ordinally, and a null value sorts before any
                        // string.
                        return string.CompareOrdinal(Permission, item.Permission);

                    case SortType.Owner:
                        return string.CompareOrdinal(Owner, item.Owner);

                    case SortType.Group:
                        return string.CompareOrdinal(Group, item.Group);

                    case SortType.INode:
                        return INode.CompareTo(item.INode);

                    case SortType.Symlink:
                        return string.CompareOrdinal(SymPath, item.SymPath);
                }
            }
            return ret;
        }

        /// <summary>
        ///     Determines whether the specified object is equal to the current <see cref="ListViewItem"/>.
        /// </summary>
        /// <param name="item">The object to compare with the current <see cref="ListViewItem"/>.</param>
        /// <returns>True if the specified <see cref="ListViewItem"/> is equal to the current <see cref="ListViewItem"/>; false otherwise.</returns>
        public override bool Equals(ListViewItem? item)
        {
            if (item is null)
            {
                return false;
            }
            // For object operands == compares references, so two entries are equal only when they
            // wrap the same info instance.
            return base.Equals(item) && CacheObject == item.CacheObject;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // If CacheObject is null, the nullable sum is null and the hash falls back to 0.
            var hashCode = base.GetHashCode() * 263;
            return CacheObject?.GetHashCode() + hashCode ?? 0;
        }

        #endregion ListViewItem

        /// <summary>
        ///     Updates the cache.
        /// </summary>
        /// <param name="directoryInfo">Information about a directory item.</param>
        internal void UpdateCache(ADirectoryInfo? directoryInfo)
        {
            // The directory info is replaced only when its full path differs from the current
            // Path. With the same path the existing object is kept and only notifications are
            // raised.
            if (directoryInfo.FullName != Path)
            {
                _di = directoryInfo;
            }
            NotifyUI();
        }

        #region Drag&Drop

        private void OnMouseMove(MouseEventArgs? p)
        {
            // Moves that start in a text box, such as the rename editor, are ignored, as are moves
            // over an unselected entry or during a rename.
            if (p?.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename)
            {
                return;
            }

            // Distance between the point where the drag started and the current position;
            // DragStartPoint is set outside this class.
            var diff = DragStartPoint - p!.GetPosition(null);
            if (p.LeftButton == MouseButtonState.Pressed)
            {
                // A drag begins only once the movement reaches the system minimum drag distance on
                // either axis.
                if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance)
                {
                    var data = new DataObject();
                    // The data carries a text marker, the device object stored under its own type,
                    // and a file-drop list of the paths of all selected entries, not just this
                    // one.
                    data.SetData(DataFormats.Text, "android");
                    data.SetData(RootModel.BaseModel.Device);
                    data.SetData(DataFormats.FileDrop, RootModel.SelectedItems.Select(e => e.Path).ToArray());
                    // Both copy and move are allowed; DoDragDrop returns only after the drop
                    // operation ends.
                    DragDrop.DoDragDrop(p.Source as DependencyObject, data, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
        }

        #endregion Drag&Drop
    }
}
