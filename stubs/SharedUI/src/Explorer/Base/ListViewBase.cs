// Stand-in for the missing SharedUI UI helper library: base of an explorer list.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.Internal;
using SharedUI.XTools;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Base of an explorer list: the rows, the selection (kept in step with the rows'
    /// <see cref="ListViewItemBase{TListViewItem, TListView}.IsSelected"/>), sorting, counts and the
    /// keys and mouse presses every list handles the same way. Create it on the UI thread; worker
    /// threads may change <see cref="Elements"/> while they hold <see cref="ElementsSyncObject"/>.
    /// </summary>
    public abstract class ListViewBase<TListView, TListViewItem> : INotify
        where TListView : ListViewBase<TListView, TListViewItem>
        where TListViewItem : ListViewItemBase<TListViewItem, TListView>
    {
        #region Fields

        private int _filesCount;
        private int _foldersCount;
        private bool _isBusy;
        private ListLayout _layout;
        private ListMode _mode;
        private TListViewItem _selectedItem;
        private SortType _sortType;
        private ICommand _iOnDragEnter;
        private ICommand _iOnKeyDown;
        private ICommand _iOnMouseDown;
        private ICommand _iSort;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance and keeps the current (UI) synchronization context.
        /// </summary>
        protected ListViewBase()
        {
            SynchronizationContext = SynchronizationContext.Current;
            Collections.EnableSynchronization(Elements, ElementsSyncObject, SynchronizationContext);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the rows.
        /// </summary>
        public ObservableCollection<TListViewItem> Elements { get; } = new ObservableCollection<TListViewItem>();

        /// <summary>
        /// Gets the lock object of <see cref="Elements"/>.
        /// </summary>
        public object ElementsSyncObject { get; } = new object();

        /// <summary>
        /// Gets or sets the number of listed files.
        /// </summary>
        public int FilesCount
        {
            get => _filesCount;
            protected set
            {
                if (_filesCount != value)
                {
                    _filesCount = value;
                    OnPropertyChanged(nameof(FilesCount));
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of listed folders.
        /// </summary>
        public int FoldersCount
        {
            get => _foldersCount;
            protected set
            {
                if (_foldersCount != value)
                {
                    _foldersCount = value;
                    OnPropertyChanged(nameof(FoldersCount));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the list is loading.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether many rows are being (de)selected at once; meanwhile the rows'
        /// changes are not followed, and <see cref="OnSelectionChanged"/> catches up afterwards.
        /// </summary>
        public bool IsSelecting { get; set; }

        /// <summary>
        /// Gets or sets the layout the rows are shown in.
        /// </summary>
        public ListLayout Layout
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
        /// Gets or sets what is listed.
        /// </summary>
        public ListMode Mode
        {
            get => _mode;
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        /// <summary>
        /// Gets or sets the focused row (the last one selected).
        /// </summary>
        public TListViewItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (!ReferenceEquals(_selectedItem, value))
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// Gets the selected rows, in the order they were selected.
        /// </summary>
        public ObservableCollection<TListViewItem> SelectedItems { get; } = new ObservableCollection<TListViewItem>();

        /// <summary>
        /// Gets or sets the column the rows are sorted by; changing it sorts them again.
        /// </summary>
        public SortType SortType
        {
            get => _sortType;
            set
            {
                if (_sortType != value)
                {
                    _sortType = value;
                    OnPropertyChanged(nameof(SortType));
                    Sort();
                }
            }
        }

        /// <summary>
        /// Gets the synchronization context of the thread that created the list.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>
        /// Gets where the last mouse press in the list was, for starting a drag.
        /// </summary>
        internal Point DragStartPoint { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Lists the current path again.
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// Lists the path and then runs the callback.
        /// </summary>
        public abstract void Refresh(string path, Action<CancellationToken> callback);

        /// <summary>
        /// Lists the path.
        /// </summary>
        public void Refresh(string path) => Refresh(path, null);

        /// <summary>
        /// Rebuilds <see cref="SelectedItems"/> and <see cref="SelectedItem"/> from the rows'
        /// <see cref="ListViewItemBase{TListViewItem, TListView}.IsSelected"/>.
        /// </summary>
        public void OnSelectionChanged()
        {
            TListViewItem[] selected;
            lock (ElementsSyncObject)
                selected = Elements.Where(e => e.IsSelected).ToArray();

            SelectedItems.Clear();
            foreach (TListViewItem item in selected)
                SelectedItems.Add(item);

            if (SelectedItem is null || !SelectedItem.IsSelected)
                SelectedItem = selected.FirstOrDefault();
        }

        /// <summary>
        /// Sorts the rows by <see cref="SortType"/>.
        /// </summary>
        public void Sort() => Sort(CancellationToken.None);

        /// <summary>
        /// Sorts the rows by <see cref="SortType"/> with the rows' CompareTo; equal rows keep their
        /// order.
        /// </summary>
        public void Sort(CancellationToken cancellationToken)
        {
            lock (ElementsSyncObject)
            {
                List<TListViewItem> sorted = Elements.OrderBy(e => e, Comparer<TListViewItem>.Create((a, b) => a.CompareTo(b))).ToList();
                for (int i = 0; i < sorted.Count && !cancellationToken.IsCancellationRequested; i++)
                {
                    // The rows before i are in place, so sorted[i] is found at i or later.
                    int old = i;
                    while (!ReferenceEquals(Elements[old], sorted[i]))
                        old++;
                    if (old != i)
                        Elements.Move(old, i);
                }
            }
        }

        /// <summary>
        /// Makes the row the only selected one; null selects none.
        /// </summary>
        internal void SelectOnly(TListViewItem item)
        {
            IsSelecting = true;
            foreach (TListViewItem e in SelectedItems.ToArray())
                e.IsSelected = false;
            if (item is not null)
                item.IsSelected = true;
            IsSelecting = false;
            OnSelectionChanged();
        }

        /// <summary>
        /// Follows a row's selection change (unless <see cref="IsSelecting"/>).
        /// </summary>
        internal void OnItemSelected(TListViewItem item)
        {
            if (IsSelecting)
                return;

            if (item.IsSelected)
            {
                if (!SelectedItems.Any(e => ReferenceEquals(e, item)))
                    SelectedItems.Add(item);
                SelectedItem = item;
            }
            else
            {
                for (int i = SelectedItems.Count - 1; i >= 0; i--)
                    if (ReferenceEquals(SelectedItems[i], item))
                        SelectedItems.RemoveAt(i);
                if (ReferenceEquals(SelectedItem, item))
                    SelectedItem = SelectedItems.LastOrDefault();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that copies the selected rows to the clipboard.
        /// </summary>
        public abstract ICommand ICopy { get; }

        /// <summary>
        /// Gets the command that creates an element (parameter: <see cref="CreationMode"/>).
        /// </summary>
        public abstract ICommand ICreate { get; }

        /// <summary>
        /// Gets the command that cuts the selected rows to the clipboard.
        /// </summary>
        public abstract ICommand ICut { get; }

        /// <summary>
        /// Gets the command that deletes the selected rows.
        /// </summary>
        public abstract ICommand IDelete { get; }

        /// <summary>
        /// Gets the command for the Drop event.
        /// </summary>
        public abstract ICommand IOnDrop { get; }

        /// <summary>
        /// Gets the command that opens the selected row.
        /// </summary>
        public abstract ICommand IOpen { get; }

        /// <summary>
        /// Gets the command that pastes the clipboard.
        /// </summary>
        public abstract ICommand IPaste { get; }

        /// <summary>
        /// Gets the command that shows properties.
        /// </summary>
        public abstract ICommand IProperties { get; }

        /// <summary>
        /// Gets the command for the DragEnter event of the list's empty space: nothing is selected,
        /// so a drop there goes into the current folder. A row's own DragEnter marks the event
        /// handled, so this runs only where no row is.
        /// </summary>
        public ICommand IOnDragEnter => _iOnDragEnter ??= new UICommand<DragEventArgs>(p => SelectOnly(null));

        /// <summary>
        /// Gets the command for the KeyDown event: while the selected row is renamed, Enter saves
        /// and Escape cancels; otherwise F2 starts renaming it and Delete runs <see cref="IDelete"/>.
        /// A key it acts on is marked handled.
        /// </summary>
        public virtual ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
        {
            TListViewItem item = SelectedItem;
            if (p is null || p.Handled)
                return;

            if (item?.IsRename == true)
            {
                if (p.Key == Key.Enter)
                {
                    // A refused name keeps the row in rename mode, so it can be corrected.
                    item.RenameSave();
                    p.Handled = true;
                }
                else if (p.Key == Key.Escape)
                {
                    item.IsRename = false;
                    p.Handled = true;
                }
            }
            else if (item is not null && p.Key == Key.F2)
            {
                item.IsRename = true;
                p.Handled = true;
            }
            else if (p.Key == Key.Delete && IDelete?.CanExecute(null) == true)
            {
                IDelete.Execute(null);
                p.Handled = true;
            }
        });

        /// <summary>
        /// Gets the command for the MouseDown event: it keeps the press position for a drag, and a
        /// right click on an unselected row selects only that row, so its context menu acts on it.
        /// </summary>
        public virtual ICommand IOnMouseDown => _iOnMouseDown ??= new UICommand<MouseButtonEventArgs>(p =>
        {
            if (p is null)
                return;

            DragStartPoint = p.GetPosition(null);
            if (p.ChangedButton == MouseButton.Right && (p.OriginalSource as FrameworkElement)?.DataContext is TListViewItem item && !item.IsSelected)
                SelectOnly(item);
        });

        /// <summary>
        /// Gets the command that sorts the rows by a column (parameter: <see cref="SortType"/>).
        /// </summary>
        public ICommand ISort => _iSort ??= new UICommand<SortType>(p => SortType = p);

        #endregion
    }
}
