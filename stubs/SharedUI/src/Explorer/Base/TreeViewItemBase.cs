// Stand-in for the missing SharedUI UI helper library: base of an explorer tree node.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.Internal;
using SharedUI.XTools;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Base of a tree node. A new node holds one null child, which marks its children as not
    /// loaded yet (and lets the view show an expander); opening the node loads them. Worker
    /// threads may change <see cref="Children"/> while they hold <see cref="ChildrenSyncObject"/>.
    /// </summary>
    public abstract class TreeViewItemBase<TTreeViewItem, TTreeView> : INotify, IEquatable<TTreeViewItem>
        where TTreeViewItem : TreeViewItemBase<TTreeViewItem, TTreeView>
        where TTreeView : TreeViewBase<TTreeView, TTreeViewItem>
    {
        #region Fields

        private ElementType _id;
        private bool _isExpanded;
        private bool _isExpanding;
        private bool _isSelected;
        private ICommand _iOnDragEnter;
        private ICommand _iRename;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new node of the tree.
        /// </summary>
        /// <param name="rootModel">The tree the node belongs to.</param>
        protected TreeViewItemBase(TTreeView rootModel)
        {
            RootModel = rootModel ?? throw Tools.ExFactory.ArgumentNull(nameof(rootModel), typeof(TTreeView));
            Children.Add(null);
            Collections.EnableSynchronization(Children, ChildrenSyncObject, rootModel.SynchronizationContext);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the child nodes; a lone null child means they are not loaded yet.
        /// </summary>
        public ObservableCollection<TTreeViewItem> Children { get; } = new ObservableCollection<TTreeViewItem>();

        /// <summary>
        /// Gets the lock object of <see cref="Children"/>.
        /// </summary>
        public object ChildrenSyncObject { get; } = new object();

        /// <summary>
        /// Gets the entries of the node's context menu.
        /// </summary>
        public abstract IEnumerable<object> ContextMenu { get; }

        /// <summary>
        /// Gets where the last mouse press in the tree was, for starting a drag.
        /// </summary>
        public Point DragStartPoint => RootModel.DragStartPoint;

        /// <summary>
        /// Gets or sets the kind of the node.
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
        /// Gets or sets whether the node is open; opening a node whose children are not loaded
        /// loads them on a worker thread.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));

                    if (value && !IsLoaded)
                        Task.Factory.StartNew(() => Refresh(CancellationToken.None), CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the node is loading its children.
        /// </summary>
        public bool IsExpanding
        {
            get => _isExpanding;
            set
            {
                if (_isExpanding != value)
                {
                    _isExpanding = value;
                    OnPropertyChanged(nameof(IsExpanding));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the name is being edited.
        /// </summary>
        public abstract bool IsRename { get; set; }

        /// <summary>
        /// Gets or sets whether the node is selected; selecting it makes it the tree's
        /// <see cref="TreeViewBase{TTreeView, TTreeViewItem}.SelectedItem"/>.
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

                    if (value)
                        RootModel.SelectedItem = (TTreeViewItem)this;
                }
            }
        }

        /// <summary>
        /// Gets or sets the shown name (the edited name while renaming).
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets or sets the parent node; null for a root node.
        /// </summary>
        public TTreeViewItem Parent { get; set; }

        /// <summary>
        /// Gets the full path of the node.
        /// </summary>
        public abstract string Path { get; }

        /// <summary>
        /// Gets the tree the node belongs to.
        /// </summary>
        public TTreeView RootModel { get; }

        /// <summary>
        /// Gets the target of a link.
        /// </summary>
        public abstract string SymPath { get; }

        /// <summary>
        /// Gets whether the children have been loaded (no null placeholder is left).
        /// </summary>
        internal bool IsLoaded
        {
            get
            {
                lock (ChildrenSyncObject)
                    return !(Children.Count == 1 && Children[0] is null);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reloads the children.
        /// </summary>
        public abstract void Refresh(CancellationToken cancellationToken);

        /// <summary>
        /// Saves the edited name; false when it was refused.
        /// </summary>
        public abstract bool RenameSave();

        /// <summary>
        /// Sorts the children by name (the null placeholder stays last).
        /// </summary>
        public void Sort(CancellationToken cancellationToken)
        {
            lock (ChildrenSyncObject)
            {
                List<TTreeViewItem> sorted = Children.OrderBy(c => c is null).ThenBy(c => c?.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
                for (int i = 0; i < sorted.Count && !cancellationToken.IsCancellationRequested; i++)
                {
                    // The entries before i are in place, so sorted[i] is found at i or later.
                    int old = i;
                    while (!ReferenceEquals(Children[old], sorted[i]))
                        old++;
                    if (old != i)
                        Children.Move(old, i);
                }
            }
        }

        /// <summary>
        /// Marks the node open without loading anything, e.g. after its children were filled by
        /// someone else.
        /// </summary>
        protected internal void ExpandInternal()
        {
            if (!_isExpanded)
            {
                _isExpanded = true;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Raises the change of every shown value, e.g. after the node's data was reloaded.
        /// </summary>
        protected virtual void NotifyUI()
        {
            OnPropertyChanged(nameof(ID));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Path));
            OnPropertyChanged(nameof(SymPath));
        }

        /// <summary>
        /// Returns whether the node is of the same kind; derived nodes add their own data.
        /// </summary>
        public virtual bool Equals(TTreeViewItem item) => item is not null && ID == item.ID;

        public override bool Equals(object obj) => Equals(obj as TTreeViewItem);

        public override int GetHashCode() => (int)ID;

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command for the DragEnter event of the node: the node under the pointer becomes
        /// the tree's <see cref="TreeViewBase{TTreeView, TTreeViewItem}.SelectedItem"/>, where a drop
        /// goes. The event is marked handled, so neither the parent nodes nor the tree select
        /// anything else.
        /// </summary>
        public ICommand IOnDragEnter => _iOnDragEnter ??= new UICommand<DragEventArgs>(p =>
        {
            IsSelected = true;
            p.Handled = true;
        });

        /// <summary>
        /// Gets the command for the MouseLeftButtonUp event of the node.
        /// </summary>
        public abstract ICommand IOnMouseLeftButtonUp { get; }

        /// <summary>
        /// Gets the command for the MouseMove event of the node (starts a drag).
        /// </summary>
        public abstract ICommand IOnMouseMove { get; }

        /// <summary>
        /// Gets the command that starts renaming the node.
        /// </summary>
        public ICommand IRename => _iRename ??= new UICommand(p => IsRename = true);

        #endregion
    }
}
