/*
 * Wraps exactly one FTP directory or file entry as a row of an explorer list view: it exposes the
 * entry's metadata, builds its context menu, runs inline rename, starts drag and drop and supplies
 * ordering and equality for sorting. Most metadata getters read the directory object first and the
 * file object second. Rename works in three steps that share the `_editName` field: setting
 * `IsRename` to true seeds the edit text, the view writes edits through the `Name` setter, and
 * `RenameSave` validates and commits them. After a successful rename it refreshes the entry,
 * raises change notifications, re-sorts the parent list and, for folders, updates the tree view's
 * cache.
 */
using FtpCtrl.IO;
using SharedUI;
using SharedUI.Base;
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
using FtpCtrlUI.Internal;

namespace FtpCtrlUI.Explorer.Models
{
    /// <summary>
    /// Each instance holds either `_di` or `_fi`, never both, depending on which constructor built
    /// it.
    /// </summary>
    public sealed class ListViewItem : ListViewItemBase<ListViewItem, ListView>
    {
        /// <summary>
        /// Text being edited during rename. `Name` returns it while `IsRename` is true, and
        /// `RenameSave` compares it with the current name.
        /// </summary>
        private string _editName;
        private bool _isRename;
        private FFileInfo _fi;
        private FDirectoryInfo _di;
        /// <summary>
        /// Lazily created command, so every read of `IOnMouseMove` returns the same instance.
        /// </summary>
        private ICommand _iOnMouseMove;

        public ListViewItem(FDirectoryInfo directoryInfo, ListView rootmodel) : base(rootmodel)
        {
            _di = directoryInfo ?? throw FtpCtrl.Internal.ExFactory.ArgumentNull(nameof(directoryInfo), typeof(FDirectoryInfo));
            // The element kind comes from the entry's cache ID and decides which menu entries,
            // rename and compare branches apply.
            ID = (ElementType)_di.GetCache().ID;
        }

        public ListViewItem(FFileInfo fileInfo, ListView rootmodel) : base(rootmodel)
        {
            _fi = fileInfo ?? throw FtpCtrl.Internal.ExFactory.ArgumentNull(nameof(fileInfo), typeof(FFileInfo));
            ID = (ElementType)_fi.GetCache().ID;
        }

        /// <summary>
        /// cache objesi.
        /// </summary>
        public object CacheObject
        {
            // Returns the wrapped directory or file object. `Equals` compares it by reference and
            // the Properties menu entry passes it as its parameter.
            get
            {
                if (_di is not null) return _di;
                if (_fi is not null) return _fi;
                return null;
            }
        }

        /// <summary>
        /// context menu bilgileri.
        /// </summary>
        public override IEnumerable<object> ContextMenu
        {
            // An iterator, so the menu controls are created anew each time the sequence is
            // enumerated.
            get
            {
                // Every menu icon is 16 by 16.
                int h = 16, w = h;
                // Open appears for folders, symbolic folders and `LOCAL` entries; cut, copy,
                // paste, delete and rename appear only for files and folders, including symbolic
                // ones.
                if (ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER || ID is ElementType.LOCAL)
                {
                    yield return new MenuItem { Command = RootModel.IOpen, Header = Helper.GetString("explorer_contextitem_open") };
                    yield return new Separator();
                }
                if (ID is ElementType.FILE || ID is ElementType.SYMBOLIC_FILE || ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.ICut,
                        Header = Helper.GetString("general_cut"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Width = w,
                            Source = Helper.GetImage("SharedUI", "ui/cut.ico")
                        }
                    };
                }
                if (ID is ElementType.FILE || ID is ElementType.SYMBOLIC_FILE || ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.ICopy,
                        Header = Helper.GetString("general_copy"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Width = w,
                            Source = Helper.GetImage("SharedUI", "ui/copy.ico")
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
                            Width = w,
                            Source = Helper.GetImage("SharedUI", "ui/paste.ico")
                        }
                    };
                    yield return new Separator();
                }
                if (ID is not ElementType.LOCAL)
                {
                    // Shown for every kind except `LOCAL`, but always disabled.
                    yield return new MenuItem { IsEnabled = false, Command = RootModel.ICreate, CommandParameter = CreationMode.SHORTCUT, Header = Helper.GetString("explorer_contextitem_createshortcut") };
                }
                if (ID is ElementType.FILE || ID is ElementType.SYMBOLIC_FILE || ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER)
                {
                    yield return new MenuItem
                    {
                        Command = RootModel.IDelete,
                        Header = Helper.GetString("general_delete"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Width = w,
                            Source = Helper.GetImage("SharedUI", "ui/delete.ico")
                        }
                    };
                    yield return new MenuItem
                    {
                        Command = IRename,
                        Header = Helper.GetString("explorer_contextitem_rename"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = h,
                            Width = w,
                            Source = Helper.GetImage("SharedUI", "ui/rename.ico")
                        }
                    };
                }
                // A separator and the Properties entry end the menu for every element kind.
                yield return new Separator();
                yield return new MenuItem { Command = RootModel.IProperties, CommandParameter = CacheObject, Header = Helper.GetString("explorer_contextitem_properties") };
            }
        }

        /// <summary>
        /// rename alınabilir modu.
        /// </summary>
        public override bool IsRename
        {
            get => _isRename;
            // Ignored for any kind other than file, folder or their symbolic forms, so those rows
            // cannot enter rename mode.
            set
            {
                if (ID is ElementType.FILE || ID is ElementType.SYMBOLIC_FILE || ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER)
                {
                    if (_isRename != value)
                    {
                        // `_editName` is assigned before `_isRename`, so `Name` still returns the
                        // entry's real name here. Leaving rename mode clears the edit text.
                        _editName = value ? Name : string.Empty;
                        _isRename = value;
                        OnPropertyChanged(nameof(IsRename));
                    }
                }
            }
        }

        /// <summary>
        /// oluşturma tarihi.
        /// </summary>
        public override DateTime CreationTime
        {
            get
            {
                if (_di is not null) return _di.CreationTime;
                if (_fi is not null) return _fi.CreationTime;
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// grup bilgisi.
        /// </summary>
        public string Group
        {
            get
            {
                if (_di is not null) return _di.Group;
                if (_fi is not null) return _fi.Group;
                return null;
            }
        }

        /// <inheritdoc />
        public override DateTime LastAccessTime
        {
            get
            {
                if (_fi is not null) return _fi.CreationTime;
                if (_di is not null) return _di.CreationTime;
                return new DateTime(1970, 1, 1);
            }
        }

        /// <inheritdoc />
        public override DateTime LastWriteTime
        {
            get
            {
                if (_fi is not null) return _fi.CreationTime;
                if (_di is not null) return _di.CreationTime;
                return new DateTime(1970, 1, 1);
            }
        }

        /// <inheritdoc />
        public override string Name
        {
            get
            {
                // While renaming, the row shows the edit text instead of the entry's name.
                if (IsRename) return _editName;
                if (_di is not null) return _di.Name;
                if (_fi is not null) return _fi.Name;
                return string.Empty;
            }
            // Only updates the edit text. Nothing is renamed on the server until `RenameSave`
            // succeeds.
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// sahip bilgisi.
        /// </summary>
        public string Owner
        {
            get
            {
                if (_di is not null) return _di.Owner;
                if (_fi is not null) return _fi.Owner;
                return null;
            }
        }

        /// <inheritdoc />
        public override string Path
        {
            get
            {
                if (_di is not null) return _di.FullName;
                if (_fi is not null) return _fi.FullName;
                return null;
            }
        }

        /// <summary>
        /// izin bilgisi.
        /// </summary>
        public string Permission
        {
            get
            {
                if (_di is not null) return _di.Permission;
                if (_fi is not null) return _fi.Permission;
                return null;
            }
        }

        /// <inheritdoc />
        public override long Size
        {
            get
            {
                if (_fi is not null) return _fi.Size;
                // Folders report -1 because only file entries carry a size.
                return -1;
            }
        }

        /// <inheritdoc />
        public override string SymPath
        {
            get
            {
                if (_di is not null) return _di.SymbolicPath;
                if (_fi is not null) return _fi.SymbolicPath;
                return null;
            }
        }

        /// <inheritdoc />
        public override string Type
        {
            get
            {
                if (_di is not null) return _di.Type;
                if (_fi is not null) return _fi.Type;
                return null;
            }
        }

        /// <inheritdoc />
        public override bool RenameSave()
        {
            // Returns true when the name is unchanged or the rename succeeds. It returns false
            // outside rename mode, on an empty name, on a forbidden character or when the rename
            // call fails, and in those last three cases the row stays in rename mode.
            if (IsRename)
            {
                bool isEqual = false;
                if (ID is ElementType.FILE || ID is ElementType.SYMBOLIC_FILE)
                    isEqual = _fi.Name == _editName;
                else if (ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER)
                    isEqual = _di.Name == _editName;
                // An unchanged name leaves rename mode without calling `Rename`, so no server
                // request is made.
                if (isEqual)
                {
                    IsRename = false;
                    return true;
                }
                // Rejects a name that contains a backslash, slash, asterisk or double quote. For
                // example, "a/b" fails this test and the method returns false.
                if (!string.IsNullOrEmpty(_editName) && !Regex.IsMatch(_editName, @"(\\|\/|\*|\"")", RegexOptions.Singleline))
                {
                    if (ID is ElementType.FILE || ID is ElementType.SYMBOLIC_FILE)
                    {
                        if (_fi.Rename(_editName))
                        {
                            _fi.Refresh();
                            IsRename = false;
                            NotifyUI();
                            RootModel.Sort();
                            return true;
                        }
                    }
                    else if (ID is ElementType.FOLDER || ID is ElementType.SYMBOLIC_FOLDER)
                    {
                        // The old path is captured before renaming because `FullName` changes
                        // after `Rename` and `Refresh`, and the tree view needs the old path to
                        // find its cached node.
                        string oldPath = _di.FullName;
                        if (_di.Rename(_editName))
                        {
                            // The order matters: `Refresh` loads the new name, leaving rename mode
                            // makes `Name` read it, `NotifyUI` pushes it to bindings, and `Sort`
                            // places the row by its new name.
                            _di.Refresh();
                            IsRename = false;
                            NotifyUI();
                            RootModel.Sort();
                            RootModel.BaseModel.TreeView.SyncItemCache(oldPath, _di);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <inheritdoc />
        public override ICommand IOnMouseMove
        {
            get => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
            {
                // Dragging does not start from inside a text box, from an unselected row, or
                // during a rename, so text selection and editing keep working. A null argument
                // passes the TextBoxBase test, so it returns here only for an unselected or
                // renaming row; otherwise p.GetPosition is reached with p null.
                if (p?.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename) return;
                // Offset between the point where dragging started and the current mouse position,
                // both measured relative to the root of the window.
                var diff = DragStartPoint - p.GetPosition(null);
                // A drag starts only with the left button held and after the mouse moves past the
                // system minimum on either axis. For example, with a minimum of 4 and X moved by
                // -6, the absolute value 6 exceeds 4 and the drag begins.
                if (p.LeftButton is MouseButtonState.Pressed)
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // The payload carries the text "ftp", the explorer's ID stored under its
                        // own type as the format, and the paths of all selected rows as a file
                        // drop. This lets a target move or copy the whole selection.
                        var data = new DataObject();
                        data.SetData(DataFormats.Text, "ftp");
                        data.SetData(RootModel.BaseModel.ID);
                        data.SetData(DataFormats.FileDrop, RootModel.SelectedItems.Select(e => e.Path).ToArray());
                        DragDrop.DoDragDrop((DependencyObject)p.Source, data, DragDropEffects.Copy | DragDropEffects.Move);
                    }
            });
        }

        /// <inheritdoc />
        protected override void NotifyUI()
        {
            // The base class does not know these three FTP-only properties, so this method raises
            // their change notifications as well.
            base.NotifyUI();
            OnPropertyChanged(nameof(Group));
            OnPropertyChanged(nameof(Owner));
            OnPropertyChanged(nameof(Permission));
        }

        /// <inheritdoc />
        public override int CompareTo(ListViewItem item)
        {
            // A null item sorts before this one.
            if (item is null) return 1;
            int diff = base.CompareTo(item);
            if (diff == 0)
            {
                // When the base comparison ties, the list's current sort type picks an ordinal
                // tie-breaker. Under ordinal comparison a null string sorts before any non-null
                // string, and any other sort type leaves the two rows equal.
                return RootModel.SortType switch
                {
                    SortType.PERMISSION => string.CompareOrdinal(Permission, item.Permission),
                    SortType.OWNER => string.CompareOrdinal(Owner, item.Owner),
                    SortType.GROUP => string.CompareOrdinal(Group, item.Group),
                    SortType.SYM_PATH => string.CompareOrdinal(SymPath, item.SymPath),
                    _ => 0
                };
            }
            return diff;
        }

        /// <inheritdoc />
        public override bool Equals(ListViewItem item)
        {
            if (item is null) return false;
            // `CacheObject` is typed as `object`, so `==` compares references: two rows are equal
            // only if they also wrap the same info instance.
            return base.Equals(item) && CacheObject == item.CacheObject;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Multiplying by 263 mixes in the base hash, and in the default unchecked context an
            // overflow wraps instead of throwing.
            int baseHash = base.GetHashCode() * 263;
            // A null `CacheObject` makes the nullable sum null, and `GetValueOrDefault` turns that
            // into 0. For example, a base hash of 2 and a cache hash of 10 give 2 * 263 + 10 =
            // 536.
            return (baseHash + CacheObject?.GetHashCode()).GetValueOrDefault();
        }

        /// <summary>
        /// directory bilgisini günceller.
        /// </summary>
        /// <param name="directoryInfo">bulunulan directory bilgisi.</param>
        internal void UpdateCache(FDirectoryInfo directoryInfo)
        {
            // The stored directory object is replaced only when the given path differs from the
            // current `Path`; a null argument throws when `FullName` is read.
            if (directoryInfo.FullName != Path) _di = directoryInfo;
            // Notifications are raised even when the path matches, so bound views reread the
            // values of the existing object.
            NotifyUI();
        }
    }
}
