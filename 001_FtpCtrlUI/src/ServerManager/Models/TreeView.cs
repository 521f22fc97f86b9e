/*
 * Builds and edits the server manager's tree of server groups and servers, and turns user actions
 * into changes to the stored configuration. TreeView holds the top-level items and the tree-wide
 * commands: create, delete, drop, keys and the context menu. Each TreeViewItem wraps one
 * ConfigItem, builds its own children from the base model's Groups and Server lists, and handles
 * per-node mouse, drag and rename input. Items write changes through
 * ConfigManager.Instance.Update, and TreeView.Load rebuilds the whole tree after a reload.
 * Selection flows one way: an item becoming selected sets TreeView.SelectedItem, which sends it to
 * the server view for editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FtpCtrl.Config;
using FtpCtrl.Internal;
using FtpCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Tools;
using SharedUI.XTools;
using ExFactory = FtpCtrl.Internal.ExFactory;

namespace FtpCtrlUI.ServerManager.Models;

/// <summary>Represents the treeview model.</summary>
public sealed class TreeView : INotify, IDisposable
{
    /// <summary>
    /// Current selection; drops and new items are placed relative to it, and null means the root
    /// level.
    /// </summary>
    private TreeViewItem _selectedItem;

    internal readonly ServerManagerModel _baseModel;

    private ICommand _iCreate;

    private ICommand _iDelete;

    private ICommand _iOnDragEnter;

    private ICommand _iOnDragLeave;

    private ICommand _iOnDrop;

    private ICommand _iOnKeyDown;

    private ICommand _iRename;

    /// <summary>
    /// ID of the most recently created entry, or 0 if creation returned null; Load and LoadChildren
    /// use it to reselect that entry once the tree is rebuilt.
    /// </summary>
    internal long _lastID = -1;

    /// <inheritdoc cref="TreeView"/>
    /// <param name="basemodel">The base model.</param>
    public TreeView(ServerManagerModel basemodel)
    {
        _baseModel = basemodel;
        // Captured so that Dispose can clear the observable collections on this context.
        SynchronizationContext = SynchronizationContext.Current;
        Load();
    }
    public ObservableCollection<TreeViewItem> Elements { get; } = new();

    public void Dispose()
    {
        foreach (var j in Elements) j.Dispose();
        // Items are disposed before the collection is cleared, so each one removes its config from
        // the base model first.
        SynchronizationContext.Send(p => Elements.Clear(), null);
        GC.SuppressFinalize(this);
    }

    public TreeViewItem SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (_selectedItem != value)
            {
                _selectedItem = value;

                // The server view is told about every change, including a change to null.
                _baseModel.ServerView.Edit(_selectedItem);

                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }

    public SynchronizationContext SynchronizationContext { get; }

    /// <summary>
    /// Creates a group or server named from a localized default, then rebuilds the tree so it
    /// appears.
    /// </summary>
    public ICommand ICreate => _iCreate ??= new UICommand<CfgType>(p =>
    {
        if (SelectedItem == null)
        {
            if (p == CfgType.Group)
                _lastID = ConfigManager.Instance.CreateGroup(0, Helper.GetString("servermanager_pre_def_new_group"))?.ID ?? 0;
            else if (p == CfgType.Server)
                _lastID = ConfigManager.Instance.CreateServer(0, Helper.GetString("servermanager_pre_def_new_server"))?.ID ?? 0;
        }
        else
        {
            // A group takes new entries as children, while a server passes on its own group, so
            // the new entry becomes its sibling; for example, a selected server in group 5 gives
            // parent 5.
            var parent = SelectedItem.Type == CfgType.Group ? SelectedItem.ID : SelectedItem.Group;

            if (p == CfgType.Group) _lastID = ConfigManager.Instance.CreateGroup(parent, Helper.GetString("servermanager_pre_def_new_group"))?.ID ?? 0;
            else if (p == CfgType.Server) _lastID = ConfigManager.Instance.CreateServer(parent, Helper.GetString("servermanager_pre_def_new_server"))?.ID ?? 0;
        }

        Load();
    });

    public ICommand IDelete => _iDelete ??= new UICommand(p =>
    {
        // Delete gets null when nothing is selected; the tree changes only when the call returns
        // true.
        if (ConfigManager.Instance.Delete(SelectedItem?.CacheObject))
        {
            // Disposing first removes the config, and the whole subtree, from the base model
            // lists; the node is then unlinked from whichever collection holds it.
            SelectedItem.Dispose();

            if (SelectedItem.Parent != null)
                SelectedItem.Parent.Children.Remove(SelectedItem);
            else
                Elements.Remove(SelectedItem);

            SelectedItem = null;
        }
    });

    public ICommand IOnDragEnter => _iOnDragEnter ??= new UICommand<DragEventArgs>(p =>
    {
        // Clearing the selection means a drop that lands on no item goes to the root level;
        // item-level drag enter selects the item under the cursor again.
        SelectedItem = null;
        if (p.Data.GetDataPresent(typeof(TreeViewItem))) p.Effects = DragDropEffects.Move;
    });

    public ICommand IOnDragLeave => _iOnDragLeave ??= new UICommand<DragEventArgs>(p =>
    {
        if (p.Data.GetDataPresent(typeof(TreeViewItem))) p.Effects = DragDropEffects.None;
    });

    public ICommand IOnDrop => _iOnDrop ??= new UICommand<DragEventArgs>(p =>
    {
        if (p.Data.GetDataPresent(typeof(TreeViewItem)))
        {
            var item = (TreeViewItem)p.Data.GetData(typeof(TreeViewItem));

            // A group dropped onto itself or into its own subtree would become its own ancestor.
            for (var t = SelectedItem; t != null; t = t.Parent) if (ReferenceEquals(t, item)) item = null;

            if (item != null)
            {
                // The item is detached from its old collection before the target is chosen, so it
                // is never held in two collections at once.
                if (item.Parent != null)
                    item.Parent.Children.Remove(item);
                else
                    Elements.Remove(item);

                // Three targets: the root level (Group 0), into a group (Group set to that group's
                // ID), or beside a server (that server's parent and group).
                if (SelectedItem == null)
                {
                    item.Parent = null;
                    item.CacheObject.Group = 0;

                    Elements.Add(item);
                    ConfigManager.Instance.Update(item.CacheObject);
                }
                else if (SelectedItem.Type == CfgType.Group)
                {
                    item.Parent = SelectedItem;
                    item.CacheObject.Group = SelectedItem.ID;

                    item.Parent.Children.Add(item);
                    ConfigManager.Instance.Update(item.CacheObject);
                }
                else if (SelectedItem.Type == CfgType.Server)
                {
                    item.Parent = SelectedItem.Parent;
                    item.CacheObject.Group = SelectedItem.Group;

                    (item.Parent?.Children ?? Elements).Add(item);
                    ConfigManager.Instance.Update(item.CacheObject);
                }
            }

            // Marked handled only when the payload is a TreeViewItem, so other drag data keeps
            // routing.
            p.Handled = true;
        }
    });

    /// <summary>
    /// F2 starts a rename; while renaming, Enter commits through RenameSave and Escape cancels,
    /// discarding the edit buffer.
    /// </summary>
    public ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
    {
        if (SelectedItem != null)
        {
            if (SelectedItem.IsRename)
            {
                if (p.Key == Key.Enter)
                {
                    if (!SelectedItem.RenameSave()) _ = MessageBox.Show(Helper.GetString("error_rename_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (p.Key == Key.Escape)
                {
                    SelectedItem.IsRename = false;
                }
            }
            else if (p.Key == Key.F2)
            {
                SelectedItem.IsRename = true;
            }
        }
    });

    public ICommand IRename => _iRename ??= new UICommand(p =>
    {
        if (SelectedItem != null) SelectedItem.IsRename = true;
    });

    /// <summary>
    /// Built lazily on each read; with no selection it yields nothing, and the New submenu is
    /// offered only for groups.
    /// </summary>
    internal IEnumerable<object> ContextMenu
    {
        get
        {
            if (SelectedItem != null)
            {
                // Size of every menu icon.
                const int h = 16, w = 16;

                yield return new MenuItem
                {
                    Command = IDelete,
                    Header = Helper.GetString("general_delete"),
                    Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("SharedUI", "ui/delete.ico") }
                };

                yield return new MenuItem
                {
                    Command = IRename,
                    Header = Helper.GetString("explorer_contextitem_rename"),
                    Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("SharedUI", "ui/rename.ico") }
                };

                if (SelectedItem.Type == CfgType.Group)
                {
                    yield return new Separator();
                    yield return new MenuItem
                    {
                        Header = Helper.GetString("explorer_contextitem_new"),
                        Items =
                        {
                            new MenuItem
                            {
                                Command = ICreate, CommandParameter = CfgType.Group,
                                Header = Helper.GetString("servermanager_context_newgroup"),
                                Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("SharedUI", "ui/folderup.ico") }
                            },
                            new MenuItem
                            {
                                Command = ICreate, CommandParameter = CfgType.Server,
                                Header = Helper.GetString("servermanager_context_newserver"),
                                Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("fs/root_ftp.ico") }
                            }
                        }
                    };
                }
            }
        }
    }

    internal void Load()
    {
        // The base model reloads before the tree is cleared and rebuilt from its Groups and Server
        // lists.
        _baseModel.IReload.Execute(null);

        Elements.Clear();

        // Only entries with Group 0 are top-level; each TreeViewItem constructor builds its own
        // subtree, and groups are added before servers.
        foreach (var j in _baseModel.Groups)
            if (j.Group == 0)
                Elements.Add(new TreeViewItem(j, null, this));

        foreach (var j in _baseModel.Server)
            if (j.Group == 0)
                Elements.Add(new TreeViewItem(j, null, this) { IsSelected = _lastID == j.ID });
    }
}

/// <summary>Represents the treeview item model.</summary>
public sealed class TreeViewItem : INotify, IEquatable<TreeViewItem>, IDisposable
{
    private bool _isRename;

    private bool _isSelected;

    /// <summary>
    /// Timestamp window for a slow second click on a selected item, which starts a rename.
    /// </summary>
    private long clickTimeMin, clickTimeMax;

    /// <summary>
    /// Edit buffer shown by Name while IsRename is true.
    /// </summary>
    private string _editName;

    /// <summary>
    /// Screen point of the last left-button press; IOnMouseMove measures the drag distance from
    /// here.
    /// </summary>
    private Point _dragStartPoint;

    private readonly ConfigItem _cache;

    private readonly TreeView _rootModel;

    private ICommand _iOnDragEnter, _iOnDragLeave, _iOnEditLoaded, _iOnLostFocus;
    private ICommand _iOnMouseLeftButtonDown, _iOnMouseRightButtonDown, _iOnMouseMove;

    /// <inheritdoc cref="TreeViewItem"/>
    /// <param name="element">The element.</param>
    /// <param name="parent">The parent item.</param>
    /// <param name="rootmodel">The base model.</param>
    /// <exception cref="ArgumentNullException">element
    /// or
    /// rootmodel</exception>
    public TreeViewItem(ConfigItem element, TreeViewItem parent, TreeView rootmodel)
    {
        // A null element or root model throws; parent may be null for top-level items.
        _cache = element ?? throw ExFactory.ArgumentNull(nameof(element), typeof(ConfigItem));
        _rootModel = rootmodel ?? throw ExFactory.ArgumentNull(nameof(rootmodel), typeof(TreeView));
        Parent = parent;

        SynchronizationContext = rootmodel.SynchronizationContext;

        // Recurses through LoadChildren, so building one group builds its whole subtree.
        LoadChildren();
    }
    public ObservableCollection<TreeViewItem> Children { get; } = new();

    public void Dispose()
    {
        // Removes this entry from the base model's list for its type before disposing it and its
        // children.
        if (_cache.Type == CfgType.Group)
            _rootModel._baseModel.Groups.Remove((GroupConfig)_cache);
        else if (_cache.Type == CfgType.Server)
            _rootModel._baseModel.Server.Remove((ServerConfig)_cache);

        _cache?.Dispose();

        foreach (var j in Children) j.Dispose();

        SynchronizationContext.Send(p => Children.Clear(), null);
        GC.SuppressFinalize(this);
    }

    public void Refresh()
    {
        OnPropertyChanged(nameof(Name));

        // The server view is refreshed only when this item is the selected one.
        if (IsSelected) _rootModel._baseModel.ServerView.Refresh();
    }

    public IEnumerable<object> ContextMenu => _rootModel.ContextMenu;

    public long Group => _cache.Group;

    public System.Windows.Media.Imaging.BitmapSource Icon => _cache.Type == CfgType.Group ? Helper.GetIcon(ElementType.Folder, null, true) : Helper.GetIcon(ElementType.Ftp, "Ftp", true);

    public long ID => _cache.ID;

    public bool IsExpanded
    {
        // Always false for servers; for groups the state is the stored Expanded flag.
        get => _cache.Type == CfgType.Group && ((GroupConfig)_cache).Expanded;
        set
        {
            if (_cache.Type == CfgType.Group && ((GroupConfig)_cache).Expanded != value)
            {
                // Expanding also expands the parent, whose setter repeats this up to the root;
                // collapsing leaves ancestors as they are.
                if ((((GroupConfig)_cache).Expanded = value) && Parent != null) Parent.IsExpanded = true;

                ConfigManager.Instance.Update(_cache);

                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }

    public bool IsRename
    {
        get => _isRename;
        set
        {
            if (_isRename != value)
            {
                // The buffer is set before _isRename changes: Name still returns the stored name
                // at this point, so the buffer starts as the current name, and leaving rename
                // empties it.
                _editName = value ? Name : string.Empty;

                _isRename = value;

                OnPropertyChanged(nameof(IsRename));
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                // Only selecting sets the root's SelectedItem; deselecting leaves it unchanged.
                if (_isSelected = value) _rootModel.SelectedItem = this;

                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }

    public string Name
    {
        // While renaming, bindings see the edit buffer; the setter only changes the buffer, and
        // RenameSave commits it.
        get => IsRename ? _editName : _cache.Name;
        set
        {
            _editName = value;

            OnPropertyChanged(nameof(Name));
        }
    }

    public TreeViewItem Parent { get; internal set; }

    public SynchronizationContext SynchronizationContext { get; }

    public CfgType Type => _cache.Type;

    public bool RenameSave()
    {
        if (IsRename)
        {
            // Rejects an empty name or one containing any of \ / : * " ? < >; for example "a/b"
            // fails and the rename is cancelled.
            if (!string.IsNullOrEmpty(_editName) && !Regex.IsMatch(_editName, "(\\\\|\\/|\\:|\\*|\\\"|\\?|\\<|\\>)", RegexOptions.Singleline))
            {
                _cache.Name = _editName;

                ConfigManager.Instance.Update(_cache);
                Refresh();
                IsRename = false;
                return true;
            }

            // A rejected name ends rename mode without saving and returns false; outside rename
            // mode nothing happens.
            IsRename = false;
            Refresh();
        }

        return false;
    }

    public ICommand IOnDragEnter => _iOnDragEnter ??= new UICommand<DragEventArgs>(p =>
    {
        // Selecting the hovered item makes it the drop target used by the tree's IOnDrop.
        IsSelected = true;
        if (p.Data.GetDataPresent(typeof(TreeViewItem)))
        {
            // Only groups show a Move effect while hovered; other items show None.
            if (_cache.Type == CfgType.Group)
                p.Effects = DragDropEffects.Move;
            else
                p.Effects = DragDropEffects.None;
        }
    });

    public ICommand IOnDragLeave => _iOnDragLeave ??= new UICommand<DragEventArgs>(p =>
    {
        IsSelected = false;
        if (p.Data.GetDataPresent(typeof(TreeViewItem))) p.Effects = DragDropEffects.None;
    });

    public ICommand IOnEditLoaded => _iOnEditLoaded ??= new UICommand<RoutedEventArgs>(p =>
    {
        if (p?.Source is TextBoxBase tb)
        {
            // Selects all text and moves keyboard focus into the rename box when it loads.
            tb.SelectAll();
            System.Windows.Input.Keyboard.Focus(tb);
        }
    });

    /// <summary>
    /// Losing focus cancels the rename without saving.
    /// </summary>
    public ICommand IOnLostFocus => _iOnLostFocus ??= new UICommand<RoutedEventArgs>(p => IsRename = false);

    public ICommand IOnMouseLeftButtonDown => _iOnMouseLeftButtonDown ??= new UICommand<MouseButtonEventArgs>(p =>
    {
        _dragStartPoint = p.GetPosition(null);

        // Only a click on an already selected item that is not being renamed counts, and clicks on
        // the expander toggle are ignored.
        if (IsSelected && !IsRename && !(p.Source is System.Windows.Controls.Primitives.ToggleButton))
        {
            // A new window opens on the first click or once the old one has passed; it runs from
            // one to two double-click times after this click.
            if (clickTimeMin == 0 && clickTimeMax == 0 || p.Timestamp > clickTimeMax)
            {
                clickTimeMin = p.Timestamp + System.Windows.Forms.SystemInformation.DoubleClickTime;
                clickTimeMax = p.Timestamp + (System.Windows.Forms.SystemInformation.DoubleClickTime * 2);
            }

            // Example with a 500 ms double-click time: a click at 1000 opens the window 1500 to
            // 2500; a click at 1800 starts a rename and resets it, while a quick double click at
            // 1200 connects instead.
            if (p.Timestamp > clickTimeMin && p.Timestamp < clickTimeMax)
            {
                IsRename = true;
                clickTimeMin = clickTimeMax = 0;
            }
            else if (p.ClickCount == 2)
            {
                _rootModel._baseModel.ServerView.IConnect.Execute(null);
                p.Handled = true;
            }
        }
    });

    /// <summary>
    /// Right-click selects the item, so the shared context menu acts on it.
    /// </summary>
    public ICommand IOnMouseRightButtonDown => _iOnMouseRightButtonDown ??= new UICommand<MouseButtonEventArgs>(p => IsSelected = true);

    public ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
    {
        // No drag starts from the rename text box, from an item that is not selected, or while
        // renaming.
        if (p.OriginalSource is TextBoxBase || !IsSelected || IsRename) return;

        var diff = _dragStartPoint - p.GetPosition(null);
        // Dragging starts only with the left button held and after moving past the system minimum
        // in either axis from the press point.
        if (p.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance))
        {
            // This item is the drag payload, read back by type in both IOnDrop and the drag enter
            // handlers.
            DragDrop.DoDragDrop((DependencyObject)p.Source, this, DragDropEffects.Move);
        }
    });

    private void LoadChildren()
    {
        if (_cache.Type == CfgType.Group)
        {
            // Servers never have children; a group lists its child groups first, then its servers.
            Children.Clear();

            foreach (var j in _rootModel._baseModel.Groups)
                if (j.Group == _cache.ID)
                    Children.Add(new TreeViewItem(j, this, _rootModel));

            foreach (var j in _rootModel._baseModel.Server)
                if (j.Group == _cache.ID)
                    Children.Add(new TreeViewItem(j, this, _rootModel)
                    { IsSelected = _rootModel._lastID == j.ID });
        }
    }

    internal ConfigItem CacheObject => _cache;

    #region Functions

    /// <summary>
    /// Compares node state: child count, rename and selection flags, shown name and the wrapped
    /// config.
    /// </summary>
    public bool Equals(TreeViewItem other)
    {
        return other != null && (other.Children.Count == Children.Count
                              && other.IsRename == IsRename
                              && other.IsSelected == IsSelected
                              && other.Name == Name
                              && other.CacheObject == CacheObject);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as TreeViewItem);
    }

    public override int GetHashCode()
    {
        // Combines the same members with multiplier 167; a null Name makes the running nullable
        // value 0 before the config's hash is added.
        return ((((((unchecked(2546 * 167) + Children.GetHashCode()) * 167 + IsRename.GetHashCode()) * 167 + IsSelected.GetHashCode()) * 167 + Name?.GetHashCode(StringComparison.Ordinal)).GetValueOrDefault() * 167) + CacheObject?.GetHashCode()).GetValueOrDefault();
    }

    public static bool operator ==(TreeViewItem left, TreeViewItem right)
    {
        // Null-safe: two nulls are equal, and a null left side equals only a null right side.
        return left is object ? left.Equals(right) : right is null;
    }

    public static bool operator !=(TreeViewItem left, TreeViewItem right)
    {
        return !(left == right);
    }

    #endregion Functions
}
