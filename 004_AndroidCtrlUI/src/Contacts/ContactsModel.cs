using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Contacts.Models;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AndroidCtrlUI.Contacts
{
    /// <summary>
    /// Model class to access Android contacts data.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged"/>
    /// <seealso cref="IDisposable"/>
    public sealed class ContactsModel : INotify, IDisposable
    {
        #region Private fields

        private bool _disposed;
        private Contact? _selectedItem;
        private SortType _sortType;
        private SortDirection _sortDirection;
        private IADBClient? _cache;
        private IDeviceInfo? _device;
        private readonly ADBridge _bridge;
        private ICommand? _iRefresh;
        private ICommand? _iSortBy;
        private ICommand? _iSortDirection;
        private string _sqlitePath = "sqlite3";
        private readonly object syncDevice = new object();
        private readonly object syncRefresh = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsModel"/> class.
        /// </summary>
        public ContactsModel() : this(BridgeMode.Default, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsModel"/> class.
        /// </summary>
        /// <param name="device">
        /// The Android device.
        /// </param>
        public ContactsModel(IDeviceInfo device) : this(BridgeMode.Default, device)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsModel" /> class.
        /// </summary>
        /// <param name="bridge">
        /// The ADB bridge mode to be used to access contacts.
        /// </param>
        /// <param name="device">
        /// The Android device.
        /// </param>
        public ContactsModel(BridgeMode bridge, IDeviceInfo? device = null)
        {
            // None is rejected because the bridge needs a concrete mode to build a client.
            if (bridge == BridgeMode.None) { throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge)); }

            lock (syncDevice)
            {
                this._device = device;
                this._bridge = ADBridge.CreateFrom(this._device, bridge);
                // Refresh runs inside the device lock; it queues the load on a background task, so
                // construction does not wait for the phone to answer.
                this.Refresh();
            }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Releases the bridge and the cached client.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                // Calling Dispose twice does nothing more, since the flag blocks a second release
                // of the bridge.
                this._bridge?.Dispose();
                this._cache = null;
                this._disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Android contacts.
        /// </summary>
        public ObservableCollection<Contact> Contacts { get; } = new ObservableCollection<Contact>();

        /// <summary>
        /// Gets or sets the displayed Android device.
        /// </summary>
        ///
        /// <value>
        /// The Android device. This value can be <see langword="null"/>.
        /// </value>
        public IDeviceInfo? Device
        {
            get { lock (syncDevice) { return this._device; } }
            set
            {
                lock (syncDevice)
                {
                    if (!ReferenceEquals(this._device, value))
                    {
                        // Dropping the cached client forces the next Cache read to build one for
                        // the new device.
                        this._cache = null;
                        this._device = value;
                        // The bridge is pointed at the new device while the lock is still held, so
                        // Cache cannot build a client for the old device in between.
                        this._bridge.Switch(this._device);
                        this.OnPropertyChanged(nameof(Device));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected contact.
        /// </summary>
        ///
        /// <value>
        /// The selected contact. This value can be <see langword="null"/>.
        /// </value>
        public Contact? SelectedItem
        {
            get { return this._selectedItem; }
            set
            {
                if (!ReferenceEquals(this._selectedItem, value))
                {
                    // Assigning a contact marks it selected; assigning null skips that step
                    // because the null-coalescing default is true.
                    if (!((this._selectedItem = value)?.IsSelected ?? true)) { this._selectedItem!.IsSelected = true; }
                    this.OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// Gets or sets the direction of the contacts sort.
        /// </summary>
        ///
        /// <value>
        /// The value of the direction of the contacts sort.
        /// </value>
        public SortDirection SortDirection
        {
            get { return this._sortDirection; }
            set
            {
                if (this._sortDirection != value)
                {
                    this._sortDirection = value;
                    this.OnPropertyChanged(nameof(SortDirection));
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the contacts sort.
        /// </summary>
        ///
        /// <value>
        /// The value of the type of the contacts sort.
        /// </value>
        public SortType SortType
        {
            get { return this._sortType; }
            set
            {
                if (this._sortType != value)
                {
                    this._sortType = value;
                    this.OnPropertyChanged(nameof(SortType));
                }
            }
        }

        /// <summary>
        /// Gets or sets the SQLite path.
        /// </summary>
        ///
        /// <value>
        /// The path to the SQLite binary.
        /// </value>
        /// <remarks>
        /// <para>SQLite is lightweight disk-based database that stores everithing in a single file. The complete description is available on the <a href="https://www.sqlite.org">SQlite web site</a>.</para><para/>
        /// <para>The default path to <see cref="SQLitePath"/> is "sqlite3".</para>
        /// </remarks>
        public string SQLitePath
        {
            get { return this._sqlitePath; }
            set
            {
                if (this._sqlitePath != value)
                {
                    this._sqlitePath = value;
                    this.OnPropertyChanged(nameof(SQLitePath));
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Synchronizes <see cref="Contacts"/> with an Android device.
        /// </summary>
        public void Refresh()
        {
            // Without a device there is no client, so the refresh quietly does nothing and the
            // list keeps its current content. The client is taken once here, so a device change
            // during the load can neither null it nor mix two devices' data.
            var cache = this.Cache;
            if (cache is null) { return; }
            // Only the task takes the refresh lock: it waits on the UI thread while holding it, so
            // a refresh started from the UI thread must not wait for the lock.
            Task.Factory.StartNew(() =>
            {
                // Syncing...
                lock (syncRefresh)
                {
                    // The path is copied at load time, so a change to SQLitePath applies only
                    // from the next refresh.
                    cache.Device.Provider.Contacts.SQLitePath = this.SQLitePath;

                    // On a failed load the error is shown, but the list is still cleared and
                    // refilled from whatever IDs the provider returns.
                    if (!cache.Device.Provider.Contacts.LoadData())
                    {
                        MessageBox.Show(Helper.GetString("error_contacts_init"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }

                    // Clear
                    Application.Current?.Dispatcher.Invoke(() => { this.Contacts.Clear(); });

                    // Load and feed
                    foreach (var id in cache.Device.Provider.Contacts.GetContactIDs())
                    {
                        // Only positive IDs become contacts; zero and negative IDs are
                        // skipped. Each add is marshalled to the UI thread because the
                        // collection is bound there.
                        if (id > 0) { Application.Current?.Dispatcher.Invoke(() => { this.Contacts.Add(new Contact(id, this, cache)); }); }
                    }

                    // Sort
                    this.Sort();
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// Sorts the contacts.
        /// </summary>
        public void Sort() { this.Sort(CancellationToken.None); }

        /// <summary>
        /// Sorts the contacts.
        /// </summary>
        ///
        /// <param name="cancellationToken">
        /// The cancellation token to cancel operation.
        /// </param>
        public void Sort(CancellationToken cancellationToken)
        {
            // An empty list needs no reordering, so the method returns before any copy is made.
            if ((this.Contacts?.Count ?? 0) == 0) { return; }

            var list = this.Contacts!.ToList();
            // The comparison runs on a copy, so bound views never see the collection half sorted.
            list.Sort((first, second) => SortComparison(first, second, this.SortType));

            // Descending is the ascending result reversed, so contacts that compare equal also
            // swap order.
            if (this.SortDirection == SortDirection.Descending) { list.Reverse(); }

            // Each contact is moved to its target index in turn, so positions before i are already
            // final. For example, with target order C,A,B and current A,B,C, C moves from 2 to 0,
            // and then A and B are already in place.
            for (Int32 i = 0; i < list.Count;)
            {
                // Cancelling stops between moves and leaves the list partly ordered.
                if (cancellationToken.IsCancellationRequested) { return; }

                var index = this.Contacts.IndexOf(list[i]);
                if (index != i) { Application.Current?.Dispatcher.Invoke(() => { this.Contacts.Move(index, i); }); }
                i++;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public ICommand IRefresh => this._iRefresh ?? (this._iRefresh = new UICommand(p => this.Refresh()));

        /// <summary>
        /// Gets the sort-by command.
        /// </summary>
        public ICommand ISortBy => this._iSortBy ?? (this._iSortBy = new UICommand<SortType>(p => { this.SortType = p; this.Sort(); }));

        /// <summary>
        /// Gets the sort-direction command.
        /// </summary>
        public ICommand ISortDirection => this._iSortDirection ?? (this._iSortDirection = new UICommand<SortDirection>(p => { this.SortDirection = p; this.Sort(); }));

        #endregion

        #region Private

        /// <summary>
        /// Sorts the specified contacts.
        /// </summary>
        ///
        /// <param name="first">
        /// The first contact.
        /// </param>
        ///
        /// <param name="second">
        /// The second contact.
        /// </param>
        ///
        /// <param name="type">
        /// The sort type.
        /// </param>
        ///
        /// <returns>
        /// The value indicating whether the first specified contact is before or after the second specified contact.
        /// </returns>
        private static Int32 SortComparison(Contact? first, Contact? second, SortType type)
        {
            // Contacts that lack a Name compare as equal to every other contact, so they keep no
            // fixed place in the sort.
            if (first?.Name is not null && second?.Name is not null)
            {
                return type switch
                {
                    SortType.DisplayName => String.Compare(first.Name.DisplayName, second.Name.DisplayName, StringComparison.Ordinal),
                    SortType.FamilyName => String.Compare(first.Name.FamilyName, second.Name.FamilyName, StringComparison.Ordinal),
                    SortType.GivenName => String.Compare(first.Name.GivenName, second.Name.GivenName, StringComparison.Ordinal),
                    SortType.MiddleName => String.Compare(first.Name.MiddleName, second.Name.MiddleName, StringComparison.Ordinal),
                    SortType.Nickname => ((first.Nickname is not null) && (second.Nickname is not null) ? String.Compare(first.Nickname.Nickname, second.Nickname.Nickname, StringComparison.Ordinal) : 0),
                    SortType.PhoneticFamilyName => String.Compare(first.Name.PhoneticFamilyName, second.Name.PhoneticFamilyName, StringComparison.Ordinal),
                    SortType.PhoneticGivenName => String.Compare(first.Name.PhoneticGivenName, second.Name.PhoneticGivenName, StringComparison.Ordinal),
                    SortType.PhoneticMiddleName => String.Compare(first.Name.PhoneticMiddleName, second.Name.PhoneticMiddleName, StringComparison.Ordinal),
                    SortType.Prefix => String.Compare(first.Name.Prefix, second.Name.Prefix, StringComparison.Ordinal),
                    SortType.Suffix => String.Compare(first.Name.Suffix, second.Name.Suffix, StringComparison.Ordinal),
                    _ => 0,
                };
            }
            return 0;
        }

        /// <summary>
        /// Gets the cached Android Debug Bridge client object.
        /// </summary>
        internal IADBClient? Cache
        {
            get
            {
                lock (syncDevice)
                {
                    // The client is created lazily, once per device, and is kept until the device
                    // changes or the model is disposed.
                    if (this._cache is null && this._device is not null) { this._cache = this._bridge.Instance(this._device); }
                    return this._cache;
                }
            }
        }

        #endregion
    }
}
