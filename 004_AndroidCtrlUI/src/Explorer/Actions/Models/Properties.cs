/*
 * A view model for a properties dialog that shows and edits one device element: a directory, a
 * file, or a mount point. Each constructor stores exactly one of the three source objects, fixes
 * ID, and starts IRefresh, which reloads the source and copies its name and permission into
 * editable state. The read-only properties read from whichever source is set, checking directory,
 * then file, then mount point, and fall back to fixed values when none applies. The Permission
 * string and twelve checkbox flags keep each other in step. IApply pushes edits to the device, IOk
 * applies and then closes, ICancel closes, and IRemount toggles a mount point's access.
 */
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Explorer;
using SharedUI;
using SharedUI.Explorer;
using SharedUI.XTools;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    /// <summary>
    /// Bindings learn of changes through OnPropertyChanged. Computed properties have no setters
    /// that would raise it, so NotifyUI raises it for all of them at once.
    /// </summary>
    public sealed class Properties : AndroidCtrl.Internal.INotify
    {

        #region Properties

        /// <summary>
        /// Directories, mount points, soft links and devices get an icon from their type alone.
        /// Hard links and every other type also pass Name, which is the edited name. Because a Name
        /// change does not raise Icon, the icon follows the name as of the last NotifyUI.
        /// </summary>
        public BitmapSource Icon
        {
            get
            {
                switch (ID)
                {
                    case ElementType.DIRECTORY: return Internal.Helper.GetIcon(ID);
                    case ElementType.MOUNT_POINT: return Internal.Helper.GetIcon(ID);
                    case ElementType.SOFT_LINK: return Internal.Helper.GetIcon(ID);
                    case ElementType.DEVICE: return Internal.Helper.GetIcon(ID);
                    case ElementType.HARD_LINK: return Internal.Helper.GetIcon(ID, Name);
                    default: return Internal.Helper.GetIcon(ID, Name);
                }
            }
        }

        /// <summary>
        /// Stays true while the edited name and permission match what was last loaded or applied.
        /// IApply's CanExecute is its negation, so Apply is enabled only while edits are pending.
        /// </summary>
        public bool IsSaved
        {
            get
            {
                return _saved;
            }
            private set
            {
                if (_saved != value)
                {
                    _saved = value;
                    OnPropertyChanged(nameof(IsSaved));
                }
            }
        }

        /// <summary>
        /// Mount points, and instances with no source, report the Unix epoch instead of a real
        /// time.
        /// </summary>
        public DateTime ChangeTime
        {
            get
            {
                if (_di != null)
                    return _di.ChangeTime;
                if (_fi != null)
                    return _fi.ChangeTime;
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Null for mount points, which carry no owner or group.
        /// </summary>
        public string Group
        {
            get
            {
                if (_di != null)
                    return _di.Group;
                if (_fi != null)
                    return _fi.Group;
                return null;
            }
        }

        /// <summary>
        /// Set once by the constructor: from the source's cache ID when a cache exists, otherwise
        /// DIRECTORY or FILE. Mount points are always MOUNT_POINT.
        /// </summary>
        public ElementType ID { get; private set; }

        /// <summary>
        /// Falls back to the epoch in the same way as ChangeTime.
        /// </summary>
        public DateTime LastAccessTime
        {
            get
            {
                if (_di != null)
                    return _di.LastAccessTime;
                if (_fi != null)
                    return _fi.LastAccessTime;
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Falls back to the epoch in the same way as ChangeTime.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                if (_di != null)
                    return _di.LastWriteTime;
                if (_fi != null)
                    return _fi.LastWriteTime;
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Holds the edited name, not the device's. IApply compares it with the source's Name to
        /// decide whether to rename. For a mount point it holds the root directory, and IApply
        /// never acts on it.
        /// </summary>
        public string Name
        {
            get
            {
                return _editName;
            }
            set
            {
                if (_editName != value)
                {
                    IsSaved = false;
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Owner
        {
            get
            {
                if (_di != null)
                    return _di.Owner;
                if (_fi != null)
                    return _fi.Owner;
                return null;
            }
        }

        /// <summary>
        /// For a mount point the root directory serves as the path.
        /// </summary>
        public string Path
        {
            get
            {
                if (_di != null)
                    return _di.FullName;
                if (_fi != null)
                    return _fi.FullName;
                if (_mpi != null)
                    return _mpi.RootDirectory;
                return null;
            }
        }

        /// <summary>
        /// The private setter calls SelectChmodBoxes before raising the change, so the twelve flags
        /// already match the new string when bindings read them.
        /// </summary>
        public string Permission
        {
            get
            {
                return _permission;
            }
            private set
            {
                if (_permission != value)
                {
                    _permission = value;
                    SelectChmodBoxes();
                    OnPropertyChanged(nameof(Permission));
                }
            }
        }

        /// <summary>
        /// For a mount point this is its total size. Without any source it is -1, which lets a view
        /// tell "unknown" apart from zero.
        /// </summary>
        public long Size
        {
            get
            {
                if (_di != null)
                    return _di.Size;
                if (_fi != null)
                    return _fi.Size;
                if (_mpi != null)
                    return _mpi.TotalSize;
                return -1;
            }
        }

        public string SymPath
        {
            get
            {
                if (_di != null)
                    return _di.SymbolicPath;
                if (_fi != null)
                    return _fi.SymbolicPath;
                return null;
            }
        }

        /// <summary>
        /// Mount points have no type string of their own, so the enum name of ID is used, giving
        /// "MOUNT_POINT".
        /// </summary>
        public string Type
        {
            get
            {
                if (_di != null)
                    return _di.Type;
                if (_fi != null)
                    return _fi.Type;
                if (_mpi != null)
                    return ID.ToString();
                return null;
            }
        }

        // AMountPointInfo

        public string FileSystem
        {
            get
            {
                return _mpi?.MountFormat;
            }
        }

        /// <summary>
        /// Joins the mount options with commas, so options "rw" and "relatime" become
        /// "rw,relatime". Null when there is no mount point.
        /// </summary>
        public string Options
        {
            get
            {
                if (_mpi != null)
                    return string.Join(',', _mpi.Options);
                return null;
            }
        }

        /// <summary>
        /// The -1 default for non-mount elements matches the Size fallback.
        /// </summary>
        public long SizeFree
        {
            get
            {
                return _mpi?.TotalFreeSpace ?? -1;
            }
        }

        public int SizeUse
        {
            get
            {
                return _mpi?.Usage ?? 0;
            }
        }

        public long SizeUsed
        {
            get
            {
                return _mpi?.TotalUsedSize ?? -1;
            }
        }

        public string Source
        {
            get
            {
                return _mpi?.Source;
            }
        }

        #endregion

        #region Perms

        /// <summary>
        /// Each flag setter rebuilds Permission through UpdateChmodBox, which also marks the dialog
        /// unsaved. The O flags map to the first three permission characters.
        /// </summary>
        public bool ChmodOW
        {
            get
            {
                return _chmodOW;
            }
            set
            {
                if (_chmodOW != value)
                {
                    _chmodOW = value;
                    OnPropertyChanged(nameof(ChmodOW));
                    UpdateChmodBox();
                }
            }
        }

        public bool ChmodOR
        {
            get
            {
                return _chmodOR;
            }
            set
            {
                if (_chmodOR != value)
                {
                    _chmodOR = value;
                    OnPropertyChanged(nameof(ChmodOR));
                    UpdateChmodBox();
                }
            }
        }

        /// <summary>
        /// Clearing the owner execute flag also clears the special bit. The string is first rebuilt
        /// with '-', and the second rebuild from ChmodOS then produces the same string.
        /// </summary>
        public bool ChmodOE
        {
            get
            {
                return _chmodOE;
            }
            set
            {
                if (_chmodOE != value)
                {
                    _chmodOE = value;
                    OnPropertyChanged(nameof(ChmodOE));
                    UpdateChmodBox();
                    if (!_chmodOE)
                        ChmodOS = false;
                }
            }
        }

        /// <summary>
        /// Setting the special bit forces execute on. If execute was off, Permission briefly shows
        /// '-' in that slot, then 's' once ChmodOE is set.
        /// </summary>
        public bool ChmodOS
        {
            get
            {
                return _chmodOS;
            }
            set
            {
                if (_chmodOS != value)
                {
                    _chmodOS = value;
                    OnPropertyChanged(nameof(ChmodOS));
                    UpdateChmodBox();
                    if (_chmodOS)
                        ChmodOE = true;
                }
            }
        }

        /// <summary>
        /// The G flags map to the middle three permission characters.
        /// </summary>
        public bool ChmodGW
        {
            get
            {
                return _chmodGW;
            }
            set
            {
                if (_chmodGW != value)
                {
                    _chmodGW = value;
                    OnPropertyChanged(nameof(ChmodGW));
                    UpdateChmodBox();
                }
            }
        }

        public bool ChmodGR
        {
            get
            {
                return _chmodGR;
            }
            set
            {
                if (_chmodGR != value)
                {
                    _chmodGR = value;
                    OnPropertyChanged(nameof(ChmodGR));
                    UpdateChmodBox();
                }
            }
        }

        /// <summary>
        /// Clearing group execute also clears the group special bit, as with the owner flags.
        /// </summary>
        public bool ChmodGE
        {
            get
            {
                return _chmodGE;
            }
            set
            {
                if (_chmodGE != value)
                {
                    _chmodGE = value;
                    OnPropertyChanged(nameof(ChmodGE));
                    UpdateChmodBox();
                    if (!_chmodGE)
                        ChmodGS = false;
                }
            }
        }

        /// <summary>
        /// The group special bit is written as 's' and forces group execute on.
        /// </summary>
        public bool ChmodGS
        {
            get
            {
                return _chmodGS;
            }
            set
            {
                if (_chmodGS != value)
                {
                    _chmodGS = value;
                    OnPropertyChanged(nameof(ChmodGS));
                    UpdateChmodBox();
                    if (_chmodGS)
                        ChmodGE = true;
                }
            }
        }

        /// <summary>
        /// The P flags map to the last three permission characters.
        /// </summary>
        public bool ChmodPW
        {
            get
            {
                return _chmodPW;
            }
            set
            {
                if (_chmodPW != value)
                {
                    _chmodPW = value;
                    OnPropertyChanged(nameof(ChmodPW));
                    UpdateChmodBox();
                }
            }
        }

        public bool ChmodPR
        {
            get
            {
                return _chmodPR;
            }
            set
            {
                if (_chmodPR != value)
                {
                    _chmodPR = value;
                    OnPropertyChanged(nameof(ChmodPR));
                    UpdateChmodBox();
                }
            }
        }

        /// <summary>
        /// Clearing execute in the last triad also clears its special bit.
        /// </summary>
        public bool ChmodPE
        {
            get
            {
                return _chmodPE;
            }
            set
            {
                if (_chmodPE != value)
                {
                    _chmodPE = value;
                    OnPropertyChanged(nameof(ChmodPE));
                    UpdateChmodBox();
                    if (!_chmodPE)
                        ChmodPS = false;
                }
            }
        }

        /// <summary>
        /// The special bit of the last triad is written as 't', not 's', and forces execute on.
        /// </summary>
        public bool ChmodPS
        {
            get
            {
                return _chmodPS;
            }
            set
            {
                if (_chmodPS != value)
                {
                    _chmodPS = value;
                    OnPropertyChanged(nameof(ChmodPS));
                    UpdateChmodBox();
                    if (_chmodPS)
                        ChmodPE = true;
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Only directories and files are changed. For a mount point the body skips both branches
        /// and just marks the dialog saved. The rename runs before the chmod, and each is attempted
        /// only when its edited value differs from the source.
        /// </summary>
        public ICommand IApply
        {
            get
            {
                return _iApply ?? (_iApply = new UICommandSemiAsync(async (p) =>
                {
                    // Set false by any failed step, so a rename failure still lets the chmod run,
                    // but the dialog stays unsaved.
                    bool noerr = true;
                    if (_di != null)
                    {
                        if (Name != _di.Name)
                        {
                            // ConfigureAwait(true) resumes on the captured context, so the
                            // UI-bound setters and message boxes that follow run there.
                            if (await _di.RenameAsync(Name).ConfigureAwait(true))
                            {
                                // The source is reloaded after a successful change, so the chmod
                                // comparison below and the displayed values use the device's
                                // current state.
                                await _di.RefreshAsync().ConfigureAwait(true);
                                NotifyUI();
                            }
                            else
                            {
                                // On failure the edited name is reset to the real one; that setter
                                // marks the dialog unsaved again until the end of this command sets
                                // the final state.
                                Name = _di.Name;
                                MessageBox.Show(Internal.Helper.GetString("error_rename_fail"), Internal.Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                noerr = false;
                            }
                        }
                        if (Permission != _di.Permission)
                        {
                            if (await _di.ChmodAsync(Permission).ConfigureAwait(true))
                            {
                                await _di.RefreshAsync().ConfigureAwait(true);
                                NotifyUI();
                            }
                            else
                            {
                                // Reverting through the setter also resets the flags via
                                // SelectChmodBoxes. The flag updates mark the dialog unsaved until
                                // the final assignment below.
                                Permission = _di.Permission;
                                MessageBox.Show(Internal.Helper.GetString("error_set_permission_fail"), Internal.Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                noerr = false;
                            }
                        }
                    }
                    else if (_fi != null)
                    {
                        if (Name != _fi.Name)
                        {
                            if (await _fi.RenameAsync(Name).ConfigureAwait(true))
                            {
                                await _fi.RefreshAsync().ConfigureAwait(true);
                                NotifyUI();
                            }
                            else
                            {
                                Name = _fi.Name;
                                MessageBox.Show(Internal.Helper.GetString("error_rename_fail"), Internal.Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                noerr = false;
                            }
                        }
                        if (Permission != _fi.Permission)
                        {
                            if (await _fi.ChmodAsync(Permission).ConfigureAwait(true))
                            {
                                await _fi.RefreshAsync().ConfigureAwait(true);
                                NotifyUI();
                            }
                            else
                            {
                                Permission = _fi.Permission;
                                MessageBox.Show(Internal.Helper.GetString("error_set_permission_fail"), Internal.Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                noerr = false;
                            }
                        }
                    }
                    // A failure leaves IsSaved false, which keeps Apply enabled so the user can
                    // retry.
                    IsSaved = noerr;
                }, (p) =>
                {
                    return !IsSaved;
                }));
            }
        }

        /// <summary>
        /// _closed makes the close callback fire at most once, whether Cancel or Ok gets there
        /// first.
        /// </summary>
        public ICommand ICancel
        {
            get
            {
                return _iCancel ?? (_iCancel = new UICommand((p) =>
                {
                    if (!_closed)
                    {
                        _closed = true;
                        _onClose?.Invoke(this, EventArgs.Empty);
                    }
                }));
            }
        }

        /// <summary>
        /// Waits for the apply to finish, then closes only if it left IsSaved true. With no pending
        /// edits IsSaved is already true, so the dialog closes. After a failed apply it stays open
        /// with the reverted values.
        /// </summary>
        public ICommand IOk
        {
            get
            {
                return _iOk ?? (_iOk = new UICommandSemiAsync(async (p) =>
                {
                    await ((UICommandSemiAsync)IApply).ExecuteAsync(null).ConfigureAwait(true);
                    if (IsSaved && !_closed)
                    {
                        _closed = true;
                        _onClose?.Invoke(this, EventArgs.Empty);
                    }
                }));
            }
        }

        /// <summary>
        /// Reloads the source and replaces every edit with device values. _editName is written
        /// directly to avoid the Name setter's unsaved mark; NotifyUI raises Name afterwards.
        /// Permission goes through its setter so the flags update. A mount point gets its root
        /// directory as name, and its permission is left as it was.
        /// </summary>
        public ICommand IRefresh
        {
            get
            {
                return _iRefresh ?? (_iRefresh = new UICommandSemiAsync(async (p) =>
                {
                    IsSaved = true;
                    if (_di != null)
                    {
                        await _di.RefreshAsync().ConfigureAwait(true);
                        _editName = _di.Name;
                        Permission = _di.Permission;
                    }
                    else if (_fi != null)
                    {
                        await _fi.RefreshAsync().ConfigureAwait(true);
                        _editName = _fi.Name;
                        Permission = _fi.Permission;
                    }
                    else if (_mpi != null)
                    {
                        await _mpi.RefreshAsync().ConfigureAwait(true);
                        _editName = _mpi.RootDirectory;
                    }
                    NotifyUI();
                    // Every refresh, the first one started from a constructor included, ends marked
                    // saved, even after the flag updates made while loading the permission, since
                    // it replaces any edit with the device's values.
                    if (!_init)
                    {
                        _init = true;
                    }
                    IsSaved = true;
                }));
            }
        }

        /// <summary>
        /// Does nothing unless the element is a mount point and the user confirms the warning.
        /// </summary>
        public ICommand IRemount
        {
            get
            {
                return _iRemount ?? (_iRemount = new UICommandSemiAsync(async (p) =>
                {
                    if (_mpi != null && MessageBox.Show(Internal.Helper.GetString("warning_remount"), Internal.Helper.GetString("warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // Toggles access: a read-write mount is remounted read-only, and anything
                        // else is remounted read-write.
                        if (await _mpi.RemountAsync(_mpi.IsReadWrite ? AMountAccess.READ_ONLY : AMountAccess.READ_WRITE).ConfigureAwait(true))
                        {
                            // A successful remount is followed by a full refresh, so IsReadWrite,
                            // Options and the sizes show the new state.
                            await ((UICommandSemiAsync)IRefresh).ExecuteAsync(null).ConfigureAwait(true);
                        }
                        else
                        {
                            MessageBox.Show(Internal.Helper.GetString("error_remount_fail"), Internal.Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }));
            }
        }

        #endregion

        /// <summary>
        /// Holds the constructor's callback. It is raised by ICancel or IOk to ask the owner to
        /// close the dialog.
        /// </summary>
        private event EventHandler _onClose;
        /// <summary>
        /// Starts true so that Apply is disabled before the first load completes.
        /// </summary>
        private bool _saved = true;

        /// <summary>
        /// A null source throws at once, so every other member can rely on one source being set.
        /// </summary>
        public Properties(ADirectoryInfo directoryInfo, EventHandler onClose)
        {
            _di = directoryInfo ?? throw AndroidCtrl.Internal.ExFactory.ArgumentNull(nameof(directoryInfo), typeof(ADirectoryInfo));
            AndroidCtrl.ADB.Device.IO.IFileSystemCache? cache = _di.GetCache();
            // The cache's numeric ID is cast straight to ElementType, so both enumerations must
            // keep the same numbering.
            ID = cache == null ? ElementType.DIRECTORY : (ElementType)cache.ID;
            _onClose = onClose;
            // ICommand.Execute returns nothing, so the constructor cannot wait for the load. The
            // loaded values reach bindings through NotifyUI when it finishes.
            IRefresh.Execute(null);
        }

        public Properties(AFileInfo fileInfo, EventHandler onClose)
        {
            _fi = fileInfo ?? throw AndroidCtrl.Internal.ExFactory.ArgumentNull(nameof(fileInfo), typeof(AFileInfo));
            AndroidCtrl.ADB.Device.IO.IFileSystemCache? cache = _fi.GetCache();
            ID = cache == null ? ElementType.FILE : (ElementType)cache.ID;
            _onClose = onClose;
            IRefresh.Execute(null);
        }

        public Properties(AMountPointInfo mountPointInfo, EventHandler onClose)
        {
            _mpi = mountPointInfo ?? throw AndroidCtrl.Internal.ExFactory.ArgumentNull(nameof(mountPointInfo), typeof(AMountPointInfo));
            // Mount points need no cache lookup; their type is fixed.
            ID = ElementType.MOUNT_POINT;
            _onClose = onClose;
            IRefresh.Execute(null);
        }

        #region Commons

        /// <summary>
        /// The flags are not listed because their own setters already raise changes.
        /// </summary>
        private void NotifyUI()
        {
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(ChangeTime));
            OnPropertyChanged(nameof(Group));
            OnPropertyChanged(nameof(ID));
            OnPropertyChanged(nameof(LastAccessTime));
            OnPropertyChanged(nameof(LastWriteTime));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Owner));
            OnPropertyChanged(nameof(Path));
            OnPropertyChanged(nameof(Permission));
            OnPropertyChanged(nameof(Size));
            OnPropertyChanged(nameof(SymPath));
            OnPropertyChanged(nameof(Type));
            // AMountPointInfo
            OnPropertyChanged(nameof(FileSystem));
            OnPropertyChanged(nameof(Options));
            OnPropertyChanged(nameof(SizeFree));
            OnPropertyChanged(nameof(SizeUse));
            OnPropertyChanged(nameof(SizeUsed));
            OnPropertyChanged(nameof(Source));
        }

        /// <summary>
        /// Parses a nine-character string such as "rwxr-xr-x" into the twelve flags. A null string,
        /// or one of any other length, leaves the flags as they were.
        /// </summary>
        private void SelectChmodBoxes()
        {
            if (Permission is null || Permission.Length != 9)
                return;
            // The string and its three parts are copied first because each flag assignment below
            // rebuilds Permission through UpdateChmodBox. Without the copies, later reads would
            // see a partly rebuilt string, such as "r--------" after only ChmodOR was set.
            string perm = Permission;
            string owners = perm.Substring(0, 3);
            string groups = perm.Substring(3, 3);
            string other = perm.Substring(6, 3);
            ChmodOR = owners.Substring(0, 1) == "r";
            ChmodOW = owners.Substring(1, 1) == "w";
            // Execute is set before the special bit, so when the character is 's' the ChmodOS
            // setter finds execute already on and changes nothing more.
            ChmodOE = owners.Substring(2, 1) == "x" || owners.Substring(2, 1) == "s";
            ChmodOS = owners.Substring(2, 1) == "s";
            ChmodGR = groups.Substring(0, 1) == "r";
            ChmodGW = groups.Substring(1, 1) == "w";
            ChmodGE = groups.Substring(2, 1) == "x" || groups.Substring(2, 1) == "s";
            ChmodGS = groups.Substring(2, 1) == "s";
            ChmodPR = other.Substring(0, 1) == "r";
            ChmodPW = other.Substring(1, 1) == "w";
            // In the last triad 't' counts as execute and marks the special bit, while 's' is not
            // recognised there.
            ChmodPE = other.Substring(2, 1) == "x" || other.Substring(2, 1) == "t";
            ChmodPS = other.Substring(2, 1) == "t";
        }

        /// <summary>
        /// Marks the dialog unsaved and writes the flags back as a nine-character string. For
        /// example, owner read, write and execute, group read and execute, and last-triad read and
        /// execute give "rwxr-xr-x", and adding ChmodOS gives "rwsr-xr-x". An execute flag that is
        /// off yields '-' even when its special bit is set.
        /// </summary>
        private void UpdateChmodBox()
        {
            IsSaved = false;
            Permission = new string(new char[]
            {
                ChmodOR ? 'r' : '-',
                ChmodOW ? 'w' : '-',
                ChmodOE ? ( ChmodOS ? 's' : 'x' ) : '-',
                ChmodGR ? 'r' : '-',
                ChmodGW ? 'w' : '-',
                ChmodGE ? ( ChmodGS ? 's' : 'x' ) : '-',
                ChmodPR ? 'r' : '-',
                ChmodPW ? 'w' : '-',
                ChmodPE ? ( ChmodPS ? 't' : 'x' ) : '-',
            });
        }

        #endregion

        #region Chmod

        /// <summary>
        /// Backing fields for the twelve checkboxes, grouped by read, write, execute and special
        /// bit.
        /// </summary>
        private bool _chmodOR;
        private bool _chmodGR;
        private bool _chmodPR;

        private bool _chmodOW;
        private bool _chmodGW;
        private bool _chmodPW;

        private bool _chmodOE;
        private bool _chmodGE;
        private bool _chmodPE;

        private bool _chmodOS;
        private bool _chmodGS;
        private bool _chmodPS;

        #endregion

        #region ICommand Fields

        /// <summary>
        /// Guards the close callback so it is raised at most once.
        /// </summary>
        private bool _closed;
        private bool _init;

        /// <summary>
        /// Exactly one of these three is non-null, set by the constructor that was used.
        /// </summary>
        private readonly ADirectoryInfo? _di;
        private readonly AFileInfo? _fi;
        private readonly AMountPointInfo? _mpi;

        /// <summary>
        /// The edited name, which can differ from the source's name until applied or refreshed.
        /// </summary>
        private string? _editName;
        /// <summary>
        /// The current permission in nine-character form; null until a directory or file refresh
        /// loads one.
        /// </summary>
        private string? _permission;

        /// <summary>
        /// Commands are created lazily on first access and then reused, so IOk and IRemount can
        /// cast and await the same instances.
        /// </summary>
        private ICommand? _iApply;
        private ICommand? _iCancel;
        private ICommand? _iOk;
        private ICommand? _iRefresh;
        private ICommand? _iRemount;

        #endregion
    }
}
