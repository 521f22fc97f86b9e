// Stand-in for the missing SharedUI UI helper library: base of an explorer list row.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.XTools;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Base of a list row: its kind, selection and the columns every row has, which it compares by
    /// the list's <see cref="ListViewBase{TListView, TListViewItem}.SortType"/>.
    /// </summary>
    public abstract class ListViewItemBase<TListViewItem, TListView> : INotify, IComparable<TListViewItem>, IEquatable<TListViewItem>
        where TListViewItem : ListViewItemBase<TListViewItem, TListView>
        where TListView : ListViewBase<TListView, TListViewItem>
    {
        #region Fields

        private ElementType _id;
        private bool _isSelected;
        private ICommand _iOnDragEnter;
        private ICommand _iRename;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new row of the list.
        /// </summary>
        /// <param name="rootModel">The list the row belongs to.</param>
        protected ListViewItemBase(TListView rootModel)
        {
            RootModel = rootModel ?? throw Tools.ExFactory.ArgumentNull(nameof(rootModel), typeof(TListView));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the entries of the row's context menu.
        /// </summary>
        public abstract IEnumerable<object> ContextMenu { get; }

        public abstract DateTime CreationTime { get; }

        /// <summary>
        /// Gets where the last mouse press in the list was, for starting a drag.
        /// </summary>
        public Point DragStartPoint => RootModel.DragStartPoint;

        /// <summary>
        /// Gets or sets the kind of the row.
        /// </summary>
        public ElementType ID
        {
            get => _id;
            protected set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged(nameof(ID));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the name is being edited.
        /// </summary>
        public abstract bool IsRename { get; set; }

        /// <summary>
        /// Gets or sets whether the row is selected; the list's selection follows.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    RootModel.OnItemSelected((TListViewItem)this);
                }
            }
        }

        public abstract DateTime LastAccessTime { get; }

        public abstract DateTime LastWriteTime { get; }

        /// <summary>
        /// Gets or sets the shown name (the edited name while renaming).
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets the full path of the row.
        /// </summary>
        public abstract string Path { get; }

        /// <summary>
        /// Gets the list the row belongs to.
        /// </summary>
        public TListView RootModel { get; }

        /// <summary>
        /// Gets the size in bytes.
        /// </summary>
        public abstract long Size { get; }

        /// <summary>
        /// Gets the free bytes of a storage row; 0 for other rows.
        /// </summary>
        public virtual long SizeFree => 0;

        /// <summary>
        /// Gets the used share (percent) of a storage row; 0 for other rows.
        /// </summary>
        public virtual int SizeUse => 0;

        /// <summary>
        /// Gets the target of a link.
        /// </summary>
        public abstract string SymPath { get; }

        /// <summary>
        /// Gets the type text of the row.
        /// </summary>
        public abstract string Type { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the edited name; false when it was refused.
        /// </summary>
        public abstract bool RenameSave();

        /// <summary>
        /// Compares by the list's sort column: name, size, type or one of the times. Other columns
        /// give 0 here and are compared by the derived row.
        /// </summary>
        public virtual int CompareTo(TListViewItem item)
        {
            if (item is null)
                return 1;

            return RootModel.SortType switch
            {
                SortType.Name => String.Compare(Name, item.Name, StringComparison.CurrentCultureIgnoreCase),
                SortType.Size => Size.CompareTo(item.Size),
                SortType.Type => String.Compare(Type, item.Type, StringComparison.CurrentCultureIgnoreCase),
                SortType.CreationTime => CreationTime.CompareTo(item.CreationTime),
                SortType.LastAccessTime => LastAccessTime.CompareTo(item.LastAccessTime),
                SortType.LastWriteTime => LastWriteTime.CompareTo(item.LastWriteTime),
                _ => 0
            };
        }

        /// <summary>
        /// Raises the change of every shown value, e.g. after the row's data was reloaded.
        /// </summary>
        protected virtual void NotifyUI()
        {
            foreach (string name in new[] { nameof(ID), nameof(Name), nameof(Path), nameof(Size), nameof(SizeFree), nameof(SizeUse),
                nameof(SymPath), nameof(Type), nameof(CreationTime), nameof(LastAccessTime), nameof(LastWriteTime) })
                OnPropertyChanged(name);
        }

        /// <summary>
        /// Returns whether the row is of the same kind; derived rows add their own data.
        /// </summary>
        public virtual bool Equals(TListViewItem item) => item is not null && ID == item.ID;

        public override bool Equals(object obj) => Equals(obj as TListViewItem);

        public override int GetHashCode() => (int)ID;

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command for the DragEnter event of the row: a folder row becomes the only
        /// selected row, so a drop goes into it; over any other row nothing is selected, so a drop
        /// goes into the current folder. The event is marked handled, so the list's own DragEnter
        /// does not clear the selection again.
        /// </summary>
        public ICommand IOnDragEnter => _iOnDragEnter ??= new UICommand<DragEventArgs>(p =>
        {
            RootModel.SelectOnly(ID is ElementType.Folder or ElementType.FolderLink or ElementType.UpDirectory or ElementType.DirectoryNoAccess
                or ElementType.MountPoint or ElementType.MountPointVirtual ? (TListViewItem)this : null);
            p.Handled = true;
        });

        /// <summary>
        /// Gets the command for the MouseMove event of the row (starts a drag).
        /// </summary>
        public abstract ICommand IOnMouseMove { get; }

        /// <summary>
        /// Gets the command that starts renaming the row.
        /// </summary>
        public ICommand IRename => _iRename ??= new UICommand(p => IsRename = true);

        #endregion
    }
}
