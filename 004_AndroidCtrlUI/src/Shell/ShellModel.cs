/*
 * Hosts an interactive device shell for a WPF view. It opens a shell through an ADBridge for the
 * current device, appends everything the shell prints to the Console document, and sends typed
 * lines and Ctrl+letter keys back. The constructor and the Device setter both get a client through
 * the lazily filled Cache, start its shell and attach the same three handlers; syncDevice guards
 * _device, _cache and the shell swap. The output handlers add one paragraph per received line on
 * the UI dispatcher and trim the oldest paragraph once the count passes MAX_BLOCKS.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrlUI.Internal;
using AndroidCtrl.Internal;
using SharedUI.XTools;


namespace AndroidCtrlUI.Shell;

public sealed class ShellModel : 
    INotify, 
    IDisposable
{
    private const int CHR_A = 44;
    private const int CHR_Z = 69;

    /// <summary>
    /// Caps the paragraphs kept: trimming starts only once _count exceeds 1500, so the console
    /// settles at 1501 blocks.
    /// </summary>
    private const int MAX_BLOCKS = 1500;

    /// <summary>
    /// Returned for StartTime and ExitTime while no shell exists.
    /// </summary>
    private static readonly DateTime EPOCH = new(1970, 1, 1, 0, 0, 0);

    /// <summary>
    /// Tracks the number of paragraphs in Console; ClearConsole resets it together with the blocks,
    /// so the two stay in step.
    /// </summary>
    private int _count;
    /// <summary>
    /// Passed to WaitForExit after each received line: 5 while AutoScroll is on, 20 while it is
    /// off.
    /// </summary>
    private int _interval = 5;

    private bool _autoScroll;
    private bool _disposed;

    private string _input;
    /// <summary>
    /// The placeholder text is also Input's starting value.
    /// </summary>
    private readonly string _placeholder = Helper.GetString("shell_input_default");

    private IShell _sh;

    private IADBClient _cache;
    private IDeviceInfo _device;
    private readonly ADBridge _bridge;
    private readonly object syncDevice = new();

    private ICommand _iClear;
    private ICommand _iOnKeyDown;

    private ICommand _iOnGotFocusInput;
    private ICommand _iOnLostFocusInput;

    private ICommand _iOnGotFocusOutput;
    private ICommand _iOnLostFocusOutput;

    public ShellModel(IDeviceInfo device) : this(BridgeMode.ADB, device)
    {
    }

    [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms.", Justification = "<Pending>")]
    public ShellModel(BridgeMode bridge, IDeviceInfo device)
    {
        _input = _placeholder;

        // Rejected before any lock is taken or bridge is created, so nothing needs releasing when
        // this throws.
        if (bridge == BridgeMode.None)
        {
            throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));
        }

        lock (syncDevice)
        {
            _device = device;
            _bridge = ADBridge.CreateFrom(_device, bridge);

            // Cache is null when no device is set; then no shell is started and HasExited reports
            // true.
            if ((_sh = Cache?.GetShell()) != null)
            {
                _sh.ClosedEventHandler += OnClosed;
                _sh.ErrorEventHandler += OnErrorReceived;
                _sh.OutputEventHandler += OnOutputReceived;

                _sh.Start();
            }
        }
    }

    public FlowDocument Console
    {
        get;
    } = new()
    {
        FontFamily = new FontFamily("Courier New"),
        FontSize = 12F,
        IsColumnWidthFlexible = false,
        IsHyphenationEnabled = false,
        IsOptimalParagraphEnabled = true,
        PagePadding = new Thickness(0),
        Background = Brushes.Transparent
    };

    /// <summary>
    /// Calls after the first do nothing except SuppressFinalize.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            _sh?.Dispose();
            _bridge?.Dispose();

            // If AutoScroll was on, this also raises PropertyChanged for it.
            AutoScroll = false;

            _disposed = true;
        }

        GC.SuppressFinalize(this);
    }

    public bool AutoScroll
    {
        get => _autoScroll;
        set
        {
            // Only a real change updates the wait interval and notifies.
            if (_autoScroll != value)
            {
                _autoScroll = value;
                _interval = _autoScroll ? 5 : 20;

                OnPropertyChanged(nameof(AutoScroll));
            }
        }
    }

    public IDeviceInfo Device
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
                    // Dropping the cached client makes Cache ask the bridge for one bound to the
                    // new device.
                    _cache = null;

                    _sh?.Dispose();
                    _sh = null;

                    _device = value;
                    _bridge.Switch(_device);

                    // The new shell gets the same handlers as in the constructor, so its exit is
                    // reported through HasExited as well.
                    if ((_sh = Cache?.GetShell()) != null)
                    {
                        _sh.ClosedEventHandler += OnClosed;
                        _sh.ErrorEventHandler += OnErrorReceived;
                        _sh.OutputEventHandler += OnOutputReceived;

                        _sh.Start();
                    }

                    OnPropertyChanged(nameof(Device));
                }
            }
        }
    }

    /// <summary>
    /// With no shell these fall back to -1, EPOCH and true, so readers always get a value.
    /// </summary>
    public int ExitCode => _sh?.ExitCode ?? -1;
    public DateTime ExitTime => _sh?.ExitTime ?? EPOCH;
    public bool HasExited => _sh?.HasExited ?? true;

    public int ID => _sh?.ID ?? -1;

    public string Input
    {
        get => _input;
        set
        {
            if (_input != value)
            {
                _input = value;

                OnPropertyChanged(nameof(Input));
            }
        }
    }

    public DateTime StartTime => _sh?.StartTime ?? EPOCH;
    public ShellVersion Version => _sh?.Version ?? ShellVersion.V1;

    public ICommand IClear => _iClear ??= new UICommand(ClearConsole);

    public ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
    {
        if (_sh != null)
        {
            if (p != null)
            {
                ModifierKeys modifiers = p.KeyboardDevice.Modifiers;

                // Enter sends the whole line and empties the box; Handled keeps the text box from
                // acting on the key as well.
                if (p.Key == Key.Enter)
                {
                    _sh.WriteLine(Input);
                    Input = string.Empty;

                    p.Handled = true;
                }

                else if ((modifiers & ModifierKeys.Control) == ModifierKeys.Control && (modifiers & ModifierKeys.Alt) != ModifierKeys.Alt && p.Key is >= Key.A and <= Key.Z)
                {
                    // Requiring Ctrl without Alt excludes AltGr combinations. WPF numbers Key.A to
                    // Key.Z upward from 44, so subtracting 43 sends byte 1 for Ctrl+A, 3 for
                    // Ctrl+C and 26 for Ctrl+Z.
                    _sh.Write(new[] { (byte)(p.Key - 43) }, 0, 1);

                    p.Handled = true;
                }
            }
        }
    });

    /// <summary>
    /// _placeholder is a text shown in the input box; it is cleared on focus so it is never
    /// sent, and restored on blur when the box is empty.
    /// </summary>
    public ICommand IOnGotFocusInput => _iOnGotFocusInput ??= new UICommand<RoutedEventArgs>(p =>
    {
        if (Input == _placeholder)
        {
            Input = string.Empty;
        }
    });

    public ICommand IOnLostFocusInput => _iOnLostFocusInput ??= new UICommand<RoutedEventArgs>(p =>
    {
        // A null Input counts as empty too, so a cleared box always gets the placeholder back.
        if (string.IsNullOrEmpty(Input))
        {
            Input = _placeholder;
        }
    });

    public ICommand IOnGotFocusOutput => _iOnGotFocusOutput ??= new UICommand<RoutedEventArgs>(p =>
    {
        // Focusing the output turns AutoScroll off, which also lengthens the per-line wait to 20;
        // losing focus turns both back.
        AutoScroll = false;
    });

    public ICommand IOnLostFocusOutput => _iOnLostFocusOutput ??= new UICommand<RoutedEventArgs>(p =>
    {
        AutoScroll = true;
    });

    private IADBClient Cache
    {
        get
        {
            lock (syncDevice)
            {
                // Creates the client at most once per device, under the same lock as the Device
                // setter, and returns null while no device is set.
                return _device != null && _cache == null ? _cache = _bridge.Instance(_device) : _cache;
            }
        }
    }

    private void ClearConsole(object p)
    {
        _count = 0;

        Console?.Blocks.Clear();
    }

    private void OnClosed(object sender, EventArgs e)
    {
        // Only raises HasExited, so anything bound to it reads the value again from the shell.
        OnPropertyChanged(nameof(HasExited));
    }

    private void OnErrorReceived(object sender, ShellDataEventArgs e)
    {
        // Invoke is synchronous, so the shell's event thread waits until the paragraph is added
        // and lines appear in arrival order.
        Console.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
        {
            // Once more than MAX_BLOCKS are held, the oldest paragraph is removed before the new
            // one is added.
            if (_count > MAX_BLOCKS)
            {
                _ = Console.Blocks.Remove(Console.Blocks.FirstBlock);
                _count--;
            }

            // Error text is red to set it apart from normal output.
            Console.Blocks.Add(
                new Paragraph(
                    new Run(e.Data)
                    {
                        Foreground = Brushes.Red
                    }
                )
            );
        }));

        // Counted after the synchronous Invoke, so the next line's trim check sees this block.
        _count++;
        _ = _sh?.WaitForExit(_interval);
    }

    private void OnOutputReceived(object sender, ShellDataEventArgs e)
    {
        // Same steps as OnErrorReceived, but the text keeps the default colour.
        Console.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
        {
            if (_count > MAX_BLOCKS)
            {
                _ = Console.Blocks.Remove(Console.Blocks.FirstBlock);
                _count--;
            }

            Console.Blocks.Add(
                new Paragraph(
                    new Run(e.Data)
                )
            );
        }));

        _count++;
        _ = _sh?.WaitForExit(_interval);
    }
}
