// Stand-in for the missing SharedUI UI helper library: base of an explorer status bar.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media.Imaging;
using SharedUI.Base;
using SharedUI.Internal;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Base of the status bar below a list: the listed location with its icon, the counts of
    /// folders, files and selected rows, and the icon of the focused row.
    /// </summary>
    public abstract class InfoBarBase<TListView, TListViewItem> : INotify
        where TListView : ListViewBase<TListView, TListViewItem>
        where TListViewItem : ListViewItemBase<TListViewItem, TListView>
    {
        #region Fields

        private string _location;
        private BitmapSource _locationIcon;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance that follows the counts and selection of the list.
        /// </summary>
        /// <param name="listView">The list the bar describes.</param>
        protected InfoBarBase(TListView listView)
        {
            ListView = listView ?? throw Tools.ExFactory.ArgumentNull(nameof(listView), typeof(TListView));
            ListView.PropertyChanged += ListViewChanged;
            ListView.SelectedItems.CollectionChanged += (s, e) => OnPropertyChanged(nameof(Text));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list the bar describes.
        /// </summary>
        public TListView ListView { get; }

        /// <summary>
        /// Gets the listed location.
        /// </summary>
        public string Location
        {
            get => _location;
            private set
            {
                if (_location != value)
                {
                    _location = value;
                    OnPropertyChanged(nameof(Location));
                }
            }
        }

        /// <summary>
        /// Gets or sets the icon of the listed location.
        /// </summary>
        public BitmapSource LocationIcon
        {
            get => _locationIcon;
            protected set
            {
                if (!ReferenceEquals(_locationIcon, value))
                {
                    _locationIcon = value;
                    OnPropertyChanged(nameof(LocationIcon));
                }
            }
        }

        /// <summary>
        /// Gets the large icon of the focused row, or null.
        /// </summary>
        public BitmapSource SelectedIcon
            => ListView.SelectedItem is TListViewItem item ? GetIcon(item.ID, item.Path, false) : null;

        /// <summary>
        /// Gets the summary of the list, e.g. "3 folders, 5 files, 2 selected".
        /// </summary>
        public string Text
        {
            get
            {
                string text = String.Format(CultureInfo.CurrentCulture, Res.GetString("infobar_elements"), ListView.FoldersCount, ListView.FilesCount);
                int selected = ListView.SelectedItems.Count;
                return selected > 0 ? text + ", " + String.Format(CultureInfo.CurrentCulture, Res.GetString("infobar_selected"), selected) : text;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the location that was listed.
        /// </summary>
        /// <param name="path">The listed path.</param>
        public void UpdateLocation(string path)
        {
            Location = path;
            LocationIcon = GetIcon(path);
            OnPropertyChanged(nameof(Text));
        }

        /// <summary>
        /// Returns the icon of a location.
        /// </summary>
        protected abstract BitmapSource GetIcon(string path);

        /// <summary>
        /// Returns the icon of an element of the kind.
        /// </summary>
        protected abstract BitmapSource GetIcon(ElementType type, string path, bool small);

        private void ListViewChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ListView.SelectedItem))
                OnPropertyChanged(nameof(SelectedIcon));
            else if (e.PropertyName is nameof(ListView.FilesCount) or nameof(ListView.FoldersCount))
                OnPropertyChanged(nameof(Text));
        }

        #endregion
    }
}
