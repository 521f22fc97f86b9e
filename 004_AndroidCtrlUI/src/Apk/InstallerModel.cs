/*
 * View model for installing an APK file on an Android device over ADB. ISelectApk picks the file
 * through a dialog and sets SelectedPath, LastDirectory and CanInstall. ICreateMD5 hashes the
 * selected file. IInstallApk turns the Opt* switches into PackageInstallArgs and hands the path to
 * the device client. The client is built lazily from the bridge by Cache and dropped whenever
 * Device changes; syncDevice guards _device and _cache together, so a reader never pairs one
 * device with another device's client.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using AndroidCtrlUI.Internal;
using Microsoft.Win32;
using SharedUI.XTools;

namespace AndroidCtrlUI.Apk;

public sealed class InstallerModel : INotify, IDisposable
{
    private bool _downgrade;
    private bool _grantAll;
    private bool _forwardlock;
    private bool _reinstall;
    private bool _sdCard;
    private bool _testPackage;
    private bool _canInstall;
    private bool _disposed;
    /// <summary>
    /// Starting folder for the file dialog; it moves to the folder of each APK that is picked.
    /// </summary>
    private string _lastDirectory = Helper.BasePath;
    private string? _md5;
    private string? _selectedPath;
    /// <summary>
    /// Client for _device, created on demand by Cache and reset to null on a device change or on
    /// Dispose, so the next read builds a fresh one.
    /// </summary>
    private IADBClient? _cache;
    private IDeviceInfo? _device;
    /// <summary>
    /// Created once in the constructor and retargeted with Switch rather than replaced; this model
    /// owns it and disposes it.
    /// </summary>
    private readonly ADBridge _bridge;
    private ICommand? _iSelectApk;
    private ICommand? _iInstallApk;
    private ICommand? _iCreateMD5;
    private readonly object syncDevice = new();

    public InstallerModel() : this(BridgeMode.ADB)
    {}

    public InstallerModel(IDeviceInfo device) : this(BridgeMode.ADB, device)
    {}

    /// <summary>
    /// BridgeMode.None is rejected before anything is built; the device may be null, and the bridge
    /// is then created without a target until Device is set.
    /// </summary>
    public InstallerModel(BridgeMode bridge, IDeviceInfo? device = null)
    {
        if (bridge == BridgeMode.None)
        {
            throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));
        }

        lock (syncDevice)
        {
            _device = device;

            _bridge = ADBridge.CreateFrom(_device, bridge);
        }
    }

    #region Destructor

    /// <summary>
    /// Repeated calls do nothing because of _disposed; the commands stay reachable afterwards but
    /// have no bridge behind them.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            _bridge?.Dispose();
            _cache = null;

            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Properties

    public bool CanInstall
    {
        get => _canInstall;
        private set
        {
            if (_canInstall != value)
            {
                _canInstall = value;
                OnPropertyChanged();
            }
        }
    }

    public IDeviceInfo? Device
    {
        get
        {
            lock (syncDevice)
            {
                return _device;
            }
        }
        set
        {
            lock (syncDevice)
            {
                // Clearing _cache before Switch makes the next Cache read build a client for the
                // new device; both happen under the lock, so Cache can never hand out the old
                // client for the new device.
                if (_device != value)
                {
                    _cache = null;
                    _device = value;

                    _bridge.Switch(_device);

                    OnPropertyChanged();
                }
            }
        }
    }

    public string LastDirectory
    {
        get => _lastDirectory;
        set
        {
            if (_lastDirectory != value)
            {
                _lastDirectory = value;
                OnPropertyChanged();
            }
        }
    }

    public string? MD5
    {
        get => _md5;
        private set
        {
            if (_md5 != value)
            {
                _md5 = value;
                OnPropertyChanged();
            }
        }
    }

    public bool OptDowngrade
    {
        get => _downgrade;
        set
        {
            if (_downgrade != value)
            {
                _downgrade = value;
                OnPropertyChanged();
            }
        }
    }

    public bool OptForwardLock
    {
        get => _forwardlock;
        set
        {
            if (_forwardlock != value)
            {
                _forwardlock = value;
                OnPropertyChanged();
            }
        }
    }

    public bool OptGrantAll
    {
        get => _grantAll;
        set
        {
            if (_grantAll != value)
            {
                _grantAll = value;
                OnPropertyChanged();
            }
        }
    }

    public bool OptReinstall
    {
        get => _reinstall;
        set
        {
            if (_reinstall != value)
            {
                _reinstall = value;
                OnPropertyChanged();
            }
        }
    }

    public bool OptSDCard
    {
        get => _sdCard;
        set
        {
            if (_sdCard != value)
            {
                _sdCard = value;
                OnPropertyChanged();
            }
        }
    }

    public bool OptTestPackage
    {
        get => _testPackage;
        set
        {
            if (_testPackage != value)
            {
                _testPackage = value;
                OnPropertyChanged();
            }
        }
    }

    public string? SelectedPath
    {
        get => _selectedPath;
        private set
        {
            if (_selectedPath != value)
            {
                _selectedPath = value;
                OnPropertyChanged();
            }
        }
    }

    #endregion

    /// <summary>
    /// Created on first access and reused. Cancelling the dialog only clears CanInstall; the
    /// previous SelectedPath and MD5 stay as they were.
    /// </summary>
    public ICommand ISelectApk => _iSelectApk ??= new UICommand(_ =>
    {
        var dlg = new OpenFileDialog()
        {
            InitialDirectory = LastDirectory,
            Filter = "APK |*.apk",
            CheckFileExists = true
        };

        if (dlg.ShowDialog().GetValueOrDefault(false))
        {
            CanInstall = true;
            SelectedPath = dlg.FileName;
            // GetDirectoryName returns null for a root path, so the folder then falls back to
            // Helper.BasePath.
            LastDirectory = Path.GetDirectoryName(dlg.FileName) ?? Helper.BasePath;
        }
        else
        {
            CanInstall = false;
        }
    });

    /// <summary>
    /// Does nothing if no file is selected or the file has since been deleted, without showing any
    /// message.
    /// </summary>
    public ICommand IInstallApk => _iInstallApk ??= new UICommandSemiAsync(async _ =>
    {
        if (!string.IsNullOrEmpty(SelectedPath) && File.Exists(SelectedPath))
        {
            // Each enabled option adds one flag; for example, OptDowngrade plus OptGrantAll gives
            // AllowVersionDowngrade | GrantAllPermissions, and with no options set the value stays
            // None.
            var arguments = PackageInstallArgs.None;

            if (OptDowngrade)
            {
                arguments |= PackageInstallArgs.AllowVersionDowngrade;
            }

            if (OptForwardLock)
            {
                arguments |= PackageInstallArgs.ForwardLocked;
            }

            if (OptGrantAll)
            {
                arguments |= PackageInstallArgs.GrantAllPermissions;
            }

            if (OptReinstall)
            {
                arguments |= PackageInstallArgs.KeepData;
            }

            if (OptSDCard)
            {
                arguments |= PackageInstallArgs.OnSdCard;
            }

            if (OptTestPackage)
            {
                arguments |= PackageInstallArgs.TestOnly;
            }

            // Without a device, Cache is null and the awaited result is false, so the error box is
            // shown. Because of ConfigureAwait(false), the code after the await may run on a
            // thread-pool thread, and the setters below raise PropertyChanged from that thread.
            if (!await (Cache?.InstallAsync(SelectedPath, arguments) ?? Task.FromResult(false)).ConfigureAwait(false))
            {
                // On failure, or without a device, the selection and options are kept so the
                // install can be retried.
                MessageBox.Show(Helper.GetString("error_apkinstaller_install"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // After a successful install, only the SD card and reinstall options are reset;
                // the downgrade, forward-lock, grant-all and test options stay set for the next
                // APK.
                OptSDCard = false;
                OptReinstall = false;
                CanInstall = false;
                MD5 = string.Empty;
                SelectedPath = string.Empty;
            }
        }
    });

    /// <summary>
    /// Runs on the calling thread and reads the whole file before it returns, so a large APK blocks
    /// the UI until the hash is done.
    /// </summary>
    public ICommand ICreateMD5 => _iCreateMD5 ??= new UICommand(_ =>
    {
        if (!string.IsNullOrEmpty(SelectedPath) && File.Exists(SelectedPath))
        {
            MD5 = Hash.FromFile(SelectedPath, HashMode.Md5);
        }
    });

    #region Private

    /// <summary>
    /// Null while no device is set; otherwise returns the same client on every read until Device
    /// changes.
    /// </summary>
    private IADBClient? Cache
    {
        get
        {
            lock (syncDevice)
            {
                // create once ---> sync
                if (_cache == null && _device != null)
                {
                    _cache = _bridge.Instance(_device);
                }

                return _cache;
            }
        }
    }

    #endregion
}
