/*
 * Represents a cached Android directory as a node in the explorer tree, and builds that node's
 * children, context menu, in-place rename and drag-out data. A root node comes from the internal
 * constructor, which asks the device IO for the separator directory. Child nodes come from
 * Refresh, which creates one node per subdirectory with this node as parent. The ElementType in ID
 * decides which menu entries appear and whether rename is allowed. Edited text lives in _editName
 * until RenameSave renames on the device, re-sorts the parent, reloads children and updates the
 * list view; Refresh locks syncReader and guards Children with ChildrenSyncObject.
 */
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.XTools;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace AndroidCtrlUI.Explorer.Models
{
    /// <summary>
    /// Model behind the <see cref="TreeView"/> window. This single <see cref="TreeViewItem"/> can act as 1 of 3 elements.
    /// <para/>
    /// 1. <see cref="TreeViewItem"/> = Top-Level <see cref="DirectoryInfo"/>. This is what you see under <see cref="ViewBase{TView, TItem}.Children"/> when <see cref="TreeView"/> loads.
    /// <para/>
    /// 2. <see cref="TreeViewItem"/> = Children <see cref="DirectoryInfo"/>. This is what you see under <see cref="ViewBase{TView, TItem}.Children"/> when a top-level element is expended (clicked) upon.
    /// <para/>
    /// 3. <see cref="TreeViewItem"/> = Current Directory. This is a specialized property that when set, will force the 2 classes above to expand to show the instanced element in the tree as well as navigate the memory object query to the element.
    /// </summary>
    public sealed class TreeViewItem : TreeViewItemBase<TreeViewItem, TreeView>
    {
        /// <summary>
        /// Edit Name.
        /// </summary>
        private string _editName;
        /// <summary>
        /// Element is in a rename state.
        /// </summary>
        /// <remarks>
        /// This property is force used due to being a read-only element in AndroidCtrl.
        /// </remarks>
        private bool _isRename;
        /// <summary>
        /// Android ADB cache folder element.
        /// </summary>
        private ADirectoryInfo _di;
        /// <summary>
        /// Both command fields are created the first time their property getter runs and are then
        /// reused, so every later read returns the same command instance.
        /// </summary>
        private ICommand _iOnMouseLeftButtonUp;
        private ICommand _iOnMouseMove;

        /// <summary>
        /// Initialize element from a cached directory.
        /// </summary>
        /// <param name="directoryInfo"><see cref="DirectoryInfo"/> element data.</param>
        /// <param name="parent">Parent element</param>
        /// <param name="rootmodel">Root Model for <see cref="TreeView"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="directoryInfo"/> is null.</exception>
        public TreeViewItem(ADirectoryInfo directoryInfo, TreeViewItem parent, TreeView rootmodel) : base(rootmodel)
        {
            // syncReader is readonly with no initializer, so both constructors must set it;
            // Refresh locks on it, and a null lock object would throw.
            syncReader = new object();
            Parent = parent;
            // A null directory throws here, before the cache lookup below can dereference it.
            _di = directoryInfo ?? throw AndroidCtrl.Internal.ExFactory.ArgumentNull(nameof(directoryInfo), typeof(ADirectoryInfo));
            // The element type comes from the numeric ID of the directory's cache entry cast to
            // ElementType, so this constructor never picks folder or sub folder itself.
            ID = (ElementType)_di.GetCache().ID;
        }
        /// <summary>
        /// When called, sets <see cref="TreeViewItem"/> as <see cref="ElementType.ADBRoot"/>.
        /// </summary>
        internal TreeViewItem(TreeView rootmodel) : base(rootmodel)
        {
            syncReader = new object();

            // When there is no cache, _di stays null and ID, IsSelected and IsExpanded keep their
            // defaults.
            _di = RootModel.BaseModel.Cache?.Device.IO.DirectoryInfo(UPath.DirectorySeparator);

            if (_di != null)
            {
                ID = ElementType.ADBRoot;
                IsSelected = true;
                IsExpanded = true;
            }
        }

        #region Properties
        private readonly object syncReader;

        /// <summary>
        /// Gets <see cref="DirectoryInfo"/> class cache object.
        /// </summary>
        public object CacheObject { get { return _di; } }

        /// <summary>
        /// List of elements dictating which are available to the context menu.
        /// </summary>
        public override IEnumerable<object> ContextMenu
        {
            get
            {
                // One 16 by 16 size is shared by every menu icon built below.
                int height = 16;
                int width = 16;

                // Refresh is offered for all four directory element types, including the root and
                // sub folders.
                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem
                    || ID == ElementType.ADBRoot || ID == ElementType.SubTreeViewFolder)
                {
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Command = RootModel.IRefresh,
                        Header = Internal.Helper.GetString("general_refresh"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/refresh.ico")
                        }
                    };
                    yield return new System.Windows.Controls.Separator();
                }

                // Cut is limited to folders and items, so the root and sub folders cannot be cut.
                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem)
                {
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Command = RootModel.ICut,
                        Header = Internal.Helper.GetString("general_cut"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/cut.ico")
                        }
                    };
                }

                // Copy and paste also apply to sub folders, unlike cut.
                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem
                    || ID == ElementType.SubTreeViewFolder)
                {
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Command = RootModel.ICopy,
                        Header = Internal.Helper.GetString("general_copy"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/copy.ico")
                        }
                    };
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Command = RootModel.IPaste,
                        Header = Internal.Helper.GetString("general_paste"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/paste.ico")
                        }
                    };
                    yield return new System.Windows.Controls.Separator();
                }

                // Comparing with true treats a missing cache (null) as no BusyBox, so the tar
                // submenu is then left out.
                if (RootModel.BaseModel.Cache?.UseBusyBox == true)
                {
                    if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem)
                    {
                        var tarMenu = new System.Windows.Controls.MenuItem
                        {
                            Header = Internal.Helper.GetString("explorer_contextitem_tar_create"),
                            Icon = new System.Windows.Controls.Image
                            {
                                Height = height,
                                Width = width,
                                Source = Internal.Helper.GetImage(@"UI/tar.ico")
                            }
                        };
                        // This disabled entry only acts as a caption above the compression
                        // choices.
                        tarMenu.Items.Add(new System.Windows.Controls.MenuItem
                        {
                            Header = Internal.Helper.GetString("explorer_contextitem_tar_compression"),
                            IsEnabled = false
                        });
                        // One entry is added per CompressionTar value, and the value itself is the
                        // ITar command parameter, so adding an enum member adds a menu entry.
                        foreach (CompressionTar item in Enum.GetValues(typeof(CompressionTar)))
                        {
                            tarMenu.Items.Add(new System.Windows.Controls.MenuItem
                            {
                                Header = Internal.Helper.GetString("explorer_contextitem_tar_compression_", item.ToString()),
                                Command = RootModel.ITar,
                                CommandParameter = item
                            });
                        }
                        yield return tarMenu;

                        yield return new System.Windows.Controls.Separator();
                    }
                }

                // The shortcut entry is shown for every non-root element but is disabled.
                if (ID != ElementType.ADBRoot)
                {
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Header = Internal.Helper.GetString("explorer_contextitem_createshortcut"),
                        IsEnabled = false
                    };
                }

                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem)
                {
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Command = RootModel.IDelete,
                        Header = Internal.Helper.GetString("general_delete"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/delete.ico")
                        }
                    };

                    // Rename binds to this node's own IRename command, while the other entries go
                    // through the root model's commands.
                    yield return new System.Windows.Controls.MenuItem
                    {
                        Command = IRename,
                        Header = Internal.Helper.GetString("explorer_contextitem_rename"),
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/rename.ico")
                        }
                    };
                }

                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem || ID == ElementType.ADBRoot || ID == ElementType.SubTreeViewFolder)
                {
                    yield return new System.Windows.Controls.Separator();

                    var newCreate = new System.Windows.Controls.MenuItem
                    {
                        Header = Internal.Helper.GetString("explorer_contextitem_new")
                    };
                    newCreate.Items.Add(new System.Windows.Controls.MenuItem
                    {
                        Header = Internal.Helper.GetString("explorer_contextitem_new_sub_folder"),
                        Command = RootModel.ICreate,
                        CommandParameter = CreationMode.Folder,
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/folderup.ico")
                        }
                    });
                    // The symbolic link entry carries a command and parameter but is disabled, so
                    // it cannot be invoked from the menu.
                    newCreate.Items.Add(new System.Windows.Controls.MenuItem
                    {
                        Header = Internal.Helper.GetString("explorer_contextitem_new_sub_shortcut"),
                        IsEnabled = false,
                        Command = RootModel.ICreate,
                        CommandParameter = CreationMode.SymbolicLink,
                        Icon = new System.Windows.Controls.Image
                        {
                            Height = height,
                            Width = width,
                            Source = Internal.Helper.GetImage("SharedUI", @"ui/folderup.ico")
                        }
                    });

                    yield return newCreate;
                }

                // Properties is added for every ID, so an element matching none of the checks
                // above gets a menu that starts with this separator.
                yield return new System.Windows.Controls.Separator();
                yield return new System.Windows.Controls.MenuItem
                {
                    Command = RootModel.IProperties,
                    Header = Internal.Helper.GetString("explorer_contextitem_properties")
                };
            }
        }

        /// <summary>
        /// Gets or sets the element's ability to rename itself in the tree.
        /// </summary>
        public override bool IsRename
        {
            get { return _isRename; }
            set
            {
                // Other element types, such as the root, ignore the setter without raising any
                // notification.
                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem)
                {
                    if (_isRename != value)
                    {
                        // _editName is seeded before _isRename changes, so Name still reads the
                        // real name (the cached name or the root label) at this point; leaving
                        // rename mode clears the edit text.
                        _editName = value ? Name : String.Empty;
                        _isRename = value;
                        OnPropertyChanged(nameof(IsRename));
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets <see cref="DirectoryInfo"/> element name.
        /// </summary>
        public override string Name
        {
            get
            {
                // During rename the edit text is shown; otherwise the root gets a fixed label and
                // every other node shows the cached directory name.
                return IsRename ? _editName : ID == ElementType.ADBRoot ? "/ (Root)" : _di.Name;
            }
            set
            {
                // The setter only changes the edit buffer; nothing reaches the device until
                // RenameSave, and the getter ignores _editName while not renaming.
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        /// <summary>
        /// Gets the <see cref="DirectoryInfo"/> element path.
        /// </summary>
        public override string Path { get { return _di.FullName; } }
        /// <summary>
        /// Gets the <see cref="DirectoryInfo"/> element symbolic path name.
        /// </summary>
        public override string SymPath { get { return _di.SymbolicPath; } }
        #endregion
        #region Methods
        /// <summary>
        /// Rebuilds the child list from the device: it clears Children, adds one node per listed
        /// subdirectory, and then sorts.
        /// </summary>
        public override void Refresh(CancellationToken cancellationToken)
        {
            // Serializes refreshes of the same node so that one call's Clear cannot interleave
            // with another call's Add loop.
            lock (syncReader)
            {
                IsExpanding = true;
                RootModel.SetBusy(true);

                // The children are cleared before listing, so while the listing runs the tree
                // shows only the nodes added so far.
                lock (ChildrenSyncObject)
                    Children.Clear();

                TreeViewItem treeViewItem;
                try
                {
                    foreach (var item in _di.GetDirectories(cancellationToken))
                    {
                        // On cancellation the loop stops, but nodes already added stay in
                        // Children.
                        if (cancellationToken.IsCancellationRequested) { break; }

                        treeViewItem = new TreeViewItem(item, this, RootModel);
                        lock (ChildrenSyncObject)
                            Children.Add(treeViewItem);
                    }
                }
                finally
                {
                    // Sorting and clearing the busy state are skipped on cancellation, so the busy
                    // flag set above stays on after a cancelled refresh until the tree refresh that
                    // cancelled it ends; they also run when the listing throws, so a failed listing
                    // does not leave the explorer busy.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Sorting is skipped for an empty list.
                        if (Children.Count > 0)
                            Sort(cancellationToken);

                        RootModel.SetBusy(false);
                    }
                
                    // IsExpanding is reset on every exit path, including cancellation and
                    // exceptions.
                    IsExpanding = false;
                }
            }
        }
        /// <summary>
        /// Returns true when rename mode ends, either because the name is unchanged or because the
        /// device rename succeeded; otherwise it returns false and the node stays in rename mode
        /// with its edit text.
        /// </summary>
        public override bool RenameSave()
        {
            if (IsRename)
            {
                var isMatch = false;

                if (ID == ElementType.TreeViewFolder || ID == ElementType.TreeViewItem)
                    isMatch = _di.Name == _editName;

                // An unchanged name ends rename mode without any device call.
                if (isMatch)
                {
                    IsRename = false;
                    return true;
                }
                else
                {
                    // Rejects an empty name and any name containing a backslash, slash, asterisk
                    // or double quote; for example "a/b" fails here and the method returns false.
                    if (!String.IsNullOrEmpty(_editName) && !Regex.IsMatch(_editName, @"(\\|\/|\*|\"")", RegexOptions.Singleline))
                    {
                        // The old path is captured before the rename because FullName reflects the
                        // new name after the refresh below, and the list view needs the old path
                        // to find its entry.
                        var oldPath = _di.FullName;
                        if (_di.Rename(_editName))
                        {
                            // The entry is refreshed before rename mode ends, so that once Name
                            // falls back to the cached name it reads the new one.
                            _di.Refresh();
                            IsRename = false;
                            NotifyUI();
                            // The new name can change this node's position among its siblings; a
                            // root node has no parent, so nothing is sorted then.
                            Parent?.Sort(CancellationToken.None);

                            // Because && binds tighter than ||, children are reloaded when the
                            // node is expanded or already holds a non-null first child, since
                            // their paths contain this folder's old name.
                            if (IsExpanded || Children.Count > 0 && Children[0] != null)
                                Refresh(CancellationToken.None);

                            RootModel.BaseModel.ListView.SyncItemCache(oldPath, _di);

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A left click navigates the main explorer to this path only when the node is selected and
        /// not being renamed.
        /// </summary>
        public override ICommand IOnMouseLeftButtonUp
        {
            get
            {
                return _iOnMouseLeftButtonUp ?? (_iOnMouseLeftButtonUp = new UICommand<MouseButtonEventArgs>(
                    p =>
                    {
                        if (IsSelected && !IsRename)
                            RootModel.BaseModel.NavigateTo(Path);
                    }));
            }
        }

        public override ICommand IOnMouseMove
        {
            get
            {
                return _iOnMouseMove ?? (_iOnMouseMove = new UICommand<MouseEventArgs>(
                    p =>
                    {
                        // Moves that start over a text box, such as the rename editor, are ignored
                        // so that selecting text does not begin a drag.
                        if (p?.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase)
                            { return; }

                        if (IsSelected && !IsRename)
                        {
                            // The drag starts once either axis moves at least the system minimum
                            // from DragStartPoint; for example, with a minimum of 4, a move from
                            // (100,50) to (103,56) gives a difference of (-3,-6), and the 6 on Y
                            // triggers it.
                            var diff = DragStartPoint - p.GetPosition(null);
                            if (p.LeftButton == MouseButtonState.Pressed)
                            {
                                if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance
                                    || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance)
                                {
                                    // The payload carries a text marker, the device object under
                                    // its type's format, and a one-path FileDrop, and it allows
                                    // both copy and move.
                                    var data = new DataObject();
                                    data.SetData(DataFormats.Text, "android");
                                    data.SetData(RootModel.BaseModel.Device);
                                    data.SetData(DataFormats.FileDrop, new string[] { Path });
                                    DragDrop.DoDragDrop((DependencyObject)p.Source, data, DragDropEffects.Copy | DragDropEffects.Move);
                                }
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Besides base equality, both nodes must hold the very same cache object, because == on
        /// object compares references.
        /// </summary>
        public override bool Equals(TreeViewItem item)
        {
            if (item is null)
                return false;
            else
            {
                return (base.Equals(item) && CacheObject == item.CacheObject);
            }
        }
        public override int GetHashCode()
        {
            // The base hash is multiplied by 263 and the cache hash added as a nullable; a null
            // CacheObject makes the sum null, so GetValueOrDefault returns 0, and an overflowing
            // product wraps in the default unchecked context.
            return ((base.GetHashCode() * 263) + CacheObject?.GetHashCode()).GetValueOrDefault();
        }
        /// <summary>
        /// The stored entry is replaced only when the new one has a different full path; with the
        /// same path the old object is kept, and the UI is notified in both cases.
        /// </summary>
        internal void UpdateCache(ADirectoryInfo directoryInfo)
        {
            if (directoryInfo.FullName != Path)
                _di = directoryInfo;

            NotifyUI();
        }

        #endregion
    }
}
