/*
 * Polls the battery state of one device over ADB on a background task and exposes each reading as
 * a change-notifying property for binding. Start launches the loop. Each pass reads
 * Dumpsys.Battery through a lazily built client, copies the values onto the UI thread, then waits
 * up to Interval milliseconds on _wait. Refresh signals the wait to end early. Stop sets _exit and
 * signals, so the loop ends after its current pass. Changing Device stops the loop and drops the
 * client. Dispose defers freeing the event and the bridge until the worker has ended, because both
 * are shared with it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Internal;
using SharedUI.XTools;

namespace AndroidCtrlUI.Battery;

public sealed class MonitorModel : INotify, IDisposable
{
    private int _level;
    private int _scale;
    private int _health;
    private int _status;
    private int _temperature;
    private double _current;
    private double _voltage;
    private bool _ac;
    private bool _usb;
    private bool _present;
    private bool _disposed;
    private bool _wireless;
    private string? _technology;
    /// <summary>
    /// Task of the running poll loop, or null when none exists; the worker sets it back to null
    /// itself as it ends.
    /// </summary>
    private Task? _worker;
    private IADBClient? _cache;
    private IDeviceInfo? _device;
    private readonly ADBridge _bridge;
    private ICommand? _iRefresh;
    /// <summary>
    /// Milliseconds between polls; the default of 30000 is 30 seconds.
    /// </summary>
    private int _interval = 30000;
    /// <summary>
    /// Starts true so IsAlive is false until Start launches the worker; volatile because the
    /// worker thread reads it while the UI thread sets it.
    /// </summary>
    private volatile bool _exit = true;
    /// <summary>
    /// Starts unsignaled; Refresh and Stop set it to cut the worker's wait short.
    /// </summary>
    private readonly ManualResetEventSlim _wait = new(false);
    /// <summary>
    /// syncDevice guards _device and _cache as a pair; syncInterval guards _interval, which the
    /// worker reads on every pass.
    /// </summary>
    private readonly object syncDevice = new(), syncInterval = new();

    public MonitorModel() : this(BridgeMode.ADB)
    {}

    public MonitorModel(IDeviceInfo device) : this(BridgeMode.ADB, device)
    {}

    /// <summary>
    /// BridgeMode.None is rejected; the device may be null until Device is set, and until then
    /// Start does nothing.
    /// </summary>
    public MonitorModel(BridgeMode bridge, IDeviceInfo? device = null)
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

    public void Dispose()
    {
        if (!_disposed)
        {
            // Set before Stop so that a restart queued by Start sees the model as disposed and
            // does not launch a new loop.
            _disposed = true;

            Stop();

            _wait.Wait(100);
            // A worker still polling or waiting uses the event and the bridge until it has left
            // its loop, so they are disposed once it has ended (at once without a worker).
            (_worker ?? Task.CompletedTask).ContinueWith(_ =>
            {
                _wait.Dispose();

                _bridge?.Dispose();
            }, TaskScheduler.Default);
            _cache = null;

            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Properties

    public bool AC
    {
        get => _ac;
        private set
        {
            if (_ac != value)
            {
                _ac = value;
                OnPropertyChanged();
            }
        }
    }

    public double Current
    {
        get => _current;
        private set
        {
            if (_current != value)
            {
                _current = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Assigning a different device stops the loop but does not restart it; Start must be called
    /// again. Until the old loop has ended, that Start only queues the restart.
    /// </summary>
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
                if (_device != value)
                {
                    Stop();

                    _cache = null;
                    _device = value;

                    _bridge.Switch(_device);

                    OnPropertyChanged();
                }
            }
        }
    }

    public int Health
    {
        get => _health;
        private set
        {
            if (_health != value)
            {
                _health = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The worker reads this before each wait, so a change takes effect from the next wait. Zero
    /// polls without pause, and -1 waits until a Refresh or Stop arrives.
    /// </summary>
    public int Interval
    {
        get
        {
            lock (syncInterval)
            {
                return _interval;
            }
        }
        set
        {
            lock (syncInterval)
            {
                if (_interval != value)
                {
                    _interval = value;
                    OnPropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// True from the moment Start clears _exit until Stop is called or the loop ends by itself.
    /// </summary>
    public bool IsAlive => !_exit;

    public int Level
    {
        get => _level;
        private set
        {
            if (_level != value)
            {
                _level = value;
                OnPropertyChanged();
            }
        }
    }

    public bool Present
    {
        get => _present;
        private set
        {
            if (_present != value)
            {
                _present = value;
                OnPropertyChanged();
            }
        }
    }

    public int Scale
    {
        get => _scale;
        private set
        {
            if (_scale != value)
            {
                _scale = value;
                OnPropertyChanged();
            }
        }
    }

    public int Status
    {
        get => _status;
        private set
        {
            if (_status != value)
            {
                _status = value;
                OnPropertyChanged();
            }
        }
    }

    public string? Technology
    {
        get => _technology;
        private set
        {
            if (_technology != value)
            {
                _technology = value;
                OnPropertyChanged();
            }
        }
    }

    public int Temperature
    {
        get => _temperature;
        private set
        {
            if (_temperature != value)
            {
                _temperature = value;
                OnPropertyChanged();
            }
        }
    }

    public bool USB
    {
        get => _usb;
        private set
        {
            if (_usb != value)
            {
                _usb = value;
                OnPropertyChanged();
            }
        }
    }

    public double Voltage
    {
        get => _voltage;
        private set
        {
            if (_voltage != value)
            {
                _voltage = value;
                OnPropertyChanged();
            }
        }
    }

    public bool Wireless
    {
        get => _wireless;
        private set
        {
            if (_wireless != value)
            {
                _wireless = value;
                OnPropertyChanged();
            }
        }
    }

    #endregion

    /// <summary>
    /// Has no effect while no loop runs; no signal is left pending for a later Start.
    /// </summary>
    public void Refresh()
    {
        if (IsAlive)
        {
            _wait.Set();
        }
    }

    public void Start()
    {
        // No-op without a device, while the device is offline, or while a worker already exists,
        // so at most one poll loop runs. A worker that Stop has told to leave but that is still in
        // its loop starts the new loop once it has ended, unless the model is disposed by then.
        if (Device == null || _worker is not null || Device.State == DeviceState.Offline)
        {
            if (_exit && _worker is { IsCompleted: false } leaving)
            {
                leaving.ContinueWith(_ => { if (!_disposed) Start(); }, TaskScheduler.Default);
            }
            return;
        }

        // Cleared here rather than in the worker, so a Stop right after Start already reaches it.
        _exit = false;
        // LongRunning asks for a dedicated thread, because the loop blocks in waits for its whole
        // lifetime rather than running briefly.
        _worker = Task.Factory.StartNew(() =>
        {
            OnPropertyChanged(nameof(IsAlive));

            // The loop also ends on its own when Cache is null, for example after Device is set to
            // null; each read of Cache takes the lock.
            while (!_exit && Cache != null)
            {
                var info = Cache.Device.Dumpsys.Battery();
                // A null reading skips the update, and the properties keep their previous values.
                if (info != null)
                {
                    // Invoke blocks the worker until the UI thread has applied all the values;
                    // without a running Application, the reading is dropped.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        AC = info.AC;
                        Current = info.Current;
                        Health = info.Health;
                        Level = info.Level;
                        Present = info.Present;
                        Scale = info.Scale;
                        Status = info.Status;
                        Technology = string.IsNullOrEmpty(info.Technology) ? Internal.Helper.GetString("general_unknown") : info.Technology;
                        Temperature = info.Temperature;
                        USB = info.USB;
                        Voltage = info.Voltage;
                        Wireless = info.Wireless;
                    });
                }

                // A Refresh or Stop that arrived during the poll ends the wait at once; the signal
                // is cleared after the wait, so the next wait lasts up to Interval unless a new
                // Refresh or Stop arrives.
                _wait?.Wait(Interval);
                if (_wait?.IsSet == true)
                {
                    _wait.Reset();
                }
            }

            // Setting _exit again covers the case where the loop ended because Cache was null, so
            // IsAlive also turns false then. Clearing _worker lets the next Start launch a loop.
            _exit = true;
            _worker = null;
            OnPropertyChanged(nameof(IsAlive));
        }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
    }

    /// <summary>
    /// Only signals the loop and returns without waiting for it to end; it does nothing while no
    /// loop runs.
    /// </summary>
    public void Stop()
    {
        if (IsAlive)
        {
            _exit = true;
            _wait.Set();
        }
    }

    public ICommand IRefresh => _iRefresh ??= new UICommand(_ =>
    {
        Refresh();
    });

    #region Private

    /// <summary>
    /// Null while no device is set; otherwise the same client is returned on every read until
    /// Device changes.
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
