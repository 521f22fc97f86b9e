using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Input;
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Threading;
using System.IO;

namespace AndroidCtrlUI.RemoteDesktop
{
    /// <summary>
    /// View model for the mirrored device screen, which owns the framebuffer handle, the input
    /// shell and the bridge, and re-raises framebuffer events to its own subscribers.
    /// </summary>
    public sealed class RemoteDesktopModel : INotify, IDisposable
    {
        /// <summary>
        /// _swipeStart holds the right-button press timestamp used as the swipe duration, and _zoom is
        /// the zoom percent, which starts at 100 so the first frame shows at real size.
        /// </summary>
        private int _swipeStart, _zoom = 100;
        /// <summary>
        /// _scaleX and _scaleY are device pixels per view pixel. For example, a 1080 wide screen at
        /// zoom 50 gives Width 540 and _scaleX 2, so a click at x 100 taps x 200.
        /// </summary>
        private double _width, _height, _scaleX, _scaleY;
        private bool _cc32Bit, _disposed;
        private string _lang;
        /// <summary>
        /// Holds the last pointer position, which is the tap point or the swipe start point.
        /// </summary>
        private Point _pointerPosition;
        /// <summary>
        /// Holds the device screen size from the last frame. It stays zero until the first update,
        /// so the scale factors are not meaningful before then.
        /// </summary>
        private Int32Rect _metrics;
        private WriteableBitmap _desktop;
        private ImageFormat _screenshotFormat;
        /// <summary>
        /// syncDesktop guards the bitmap, syncDevice guards the device, bridge and cache trio,
        /// syncDraw serialises frame updates, and syncZoom guards the zoom value.
        /// </summary>
        private readonly object syncDesktop = new();
        private readonly object syncDevice = new();
        private readonly object syncDraw = new();
        private readonly object syncZoom = new();
        private IShell _sh;
        private IFramebuffer _fb;
        private IFramebufferInfo _info;
        private ADBridge _bridge;
        private IADBClient _cache;
        private IDeviceInfo _device;
        private ICommand _iOnKeyDown, _iOnMouseLeftButtonDown, _iOnMouseRightButtonDown, _iOnMouseRightButtonUp, _iPause, _iPower, _iScreenshot, _iSetFocus, _iStart, _iStop;
        // -- Note: 7.0.3c version change (event handler will be uses now like a constant)
        private event FramebufferPausedEventHandler _eventPaused;
        /// <summary>
        /// These backing delegates are raised by the On* relays and cleared on dispose, so outside
        /// subscribers never hold the framebuffer itself.
        /// </summary>
        private event FramebufferResumedEventHandler _eventResumed;
        private event FramebufferStartedEventHandler _eventStarted;
        private event FramebufferStoppedEventHandler _eventStopped;
        private event FramebufferUpdatedEventHandler _eventUpdated;

        /// <summary>
        /// Defaults to the real bridge with relay and no device. With no device, Cache stays null
        /// and there is no framebuffer until Device is set.
        /// </summary>
        public RemoteDesktopModel() : this(BridgeMode.RealWithRelay) { }
        public RemoteDesktopModel(IDeviceInfo device) : this(BridgeMode.RealWithRelay, device) { }

        /// <summary>
        /// BridgeMode.None is rejected. The synchronization context is captured here, so the model
        /// must be built on the UI thread, since frame updates marshal to it with Send.
        /// </summary>
        public RemoteDesktopModel(BridgeMode bridge, IDeviceInfo device = null)
        {
            // -- Note: 7.0.3u version change (exception handling for null parameters, etc.)
            if (bridge == BridgeMode.None)
            {
                throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));
            }

            // -- Note: 7.2.0 version change (UI context saved - before was not - default is calling thread, this may be the application and not always the UI. :)
            SynchronizationContext = SynchronizationContext.Current;

            // -- Note: 7.2.8z version change (save the current input language)
            // -- Note: 7.3.2p version change (change from CurrentThread to Thread)
            // -- Note: 7.3.2aw version change (change from Thread to Current)
            _lang = InputLanguageManager.Current.CurrentInputLanguage.TwoLetterISOLanguageName;
            // This handler is removed in Dispose. Without that, the global InputLanguageManager
            // would keep this model alive.
            InputLanguageManager.Current.InputLanguageChanged += InputLangChanged;

            lock (syncDevice)
            {
                _device = device;
                // The framebuffer is only fetched after the bridge exists, because Cache resolves
                // the client through _bridge.
                _bridge = ADBridge.CreateFrom(_device, bridge);
                // -- Note: 7.0.3g version change (handle creation changed to IFramebuffer because the remote desktop display is faster than the default/old handling.)
                _fb = Cache?.GetFramebuffer();
                // -- Note: 7.0.3g version change (assign EventHandlers here)
                if (_fb != null)
                {
                    AssignHandler();
                }
            }
        }

        /// <summary>
        /// Runs only once, because later calls do nothing. The shell and framebuffer are released
        /// before the bridge they came from.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                if (_sh != null)
                {
                    _sh.Dispose();
                    _sh = null;
                }

                // -- Note: 7.3.2p version change (dispose current frambuffer handle)
                if (_fb != null)
                {
                    _fb.Dispose();
                    _fb = null;
                }

                if (_bridge != null)
                {
                    _bridge.Dispose();
                    _bridge = null;
                }

                _cache = null;

                // -- Note: 7.0.3c version change (reset eventhandlers)
                _eventPaused = null;
                _eventResumed = null;
                _eventStarted = null;
                _eventStopped = null;
                _eventUpdated = null;

                // -- Note: 7.2.8zy version change (remove change event handler on dispose just to be sure there is no reference and garbage collector call time is better handled than in the idle timer.)
                InputLanguageManager.Current.InputLanguageChanged -= InputLangChanged;

                // -- Note: 7.0.3k version change (exception removed for already disposed objects - just return because dispose was already called.)
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Gets or sets the state of the 24 to 32 bit color format correction.
        /// </summary>
        /// <value>
        /// <c>true</c> if the 24 to 32 bit color format correction is enabled; otherwise disabled and <c>false</c> on 24, 32 bit and x565 color formats we get a "Picasso" image.
        /// </value>
        public bool ColorCorrection32Bit
        {
            get => _cc32Bit;
            set
            {
                if (_cc32Bit != value)
                {
                    _cc32Bit = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Changing the device tears down the shell and framebuffer, rebinds the bridge and opens a
        /// new framebuffer. The shell is recreated on the next Started event, not here.
        /// </summary>
        public IDeviceInfo Device
        {
            get { lock (syncDevice) { return _device; } }
            set
            {
                lock (syncDevice)
                {
                    if (_device != value)
                    {
                        // Clear the cache first so Cache asks the bridge for a client for the new
                        // device.
                        _cache = null;
                        // -- Note: 7.0.3a version change (Handle dispose framework)
                        _sh?.Dispose();
                        _sh = null;
                        _fb?.Dispose();
                        _fb = null;
                        _device = value;
                        _bridge.Switch(_device);
                        _fb = Cache?.GetFramebuffer();
                        if (_fb != null)
                        {
                            AssignHandler();
                        }

                        OnPropertyChanged();
                    }
                }
            }
        }

        public WriteableBitmap Desktop
        {
            get { lock (syncDesktop) { return _desktop; } }
            private set { lock (syncDesktop) { _desktop = value; OnPropertyChanged(); } }
        }

        public int FPS => _fb?.FPS ?? 0;

        public bool IsAlive => _fb?.IsAlive ?? false;

        public bool IsPaused => _fb?.IsPaused ?? false;

        public double Height
        {
            get => _height;
            private set
            {
                _height = value;
                // Recomputes the vertical tap scale whenever the displayed height changes.
                _scaleY = _metrics.Height / _height;
                OnPropertyChanged();
            }
        }

        public double RealHeight => _metrics.Height;

        public double RealWidth => _metrics.Width;

        public ImageFormat ScreenshotFormat
        {
            get => _screenshotFormat;
            set
            {
                if (_screenshotFormat != value) { _screenshotFormat = value; OnPropertyChanged(); }
            }
        }

        // -- Note: 7.2.2 version change (expose UI tread context to be able to avoid async call of certain function on already known UI thread context!)
        public SynchronizationContext SynchronizationContext { get; }

        public double Width
        {
            get => _width;
            private set
            {
                _width = value;
                _scaleX = _metrics.Width / _width;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Values outside 25 to 150 are ignored without an error. The height is derived from the
        /// width so the device aspect ratio is kept.
        /// </summary>
        public int Zoom
        {
            get { lock (syncZoom) { return _zoom; } }
            set
            {
                if (value >= 25 && value <= 150)
                {
                    lock (syncZoom)
                    {
                        if (_zoom != value)
                        {
                            _zoom = value;

                            OnPropertyChanged();
                            Width = _metrics.Width / 100d * _zoom;
                            Height = (Width * _metrics.Height) / _metrics.Width;
                        }
                    }
                }
            }
        }
        public void Pause() => _fb?.Pause();
        public void Screenshot() => Screenshot(null, ScreenshotFormat);
        /// <summary>
        /// A null or empty path saves to Screenshots under the base path, with a name built from
        /// the local time to the second. The extension always comes from the format, so a given
        /// path must not include one.
        /// </summary>
        public void Screenshot(string localPath, ImageFormat format = ImageFormat.Default)
        {
            // -- Note: 7.0.6u version change (use right lock!)
            lock (syncDesktop)
            {
                if (Desktop != null)
                {
                    if (string.IsNullOrEmpty(localPath))
                    {
                        localPath = Path.Combine(Helper.BasePath, "Screenshots");

                        if (!Directory.Exists(localPath))
                        {
                            Directory.CreateDirectory(localPath);
                        }

                        localPath = Path.Combine(localPath, "Screenshot." + DateTime.Now.ToString("yyyy-MM-dd_HHmmss", CultureInfo.InvariantCulture));
                    }

                    BitmapEncoder encoder;

                    switch (format)
                    {
                        case ImageFormat.Bmp:
                            encoder = new BmpBitmapEncoder();
                            localPath += ".bmp";
                            break;
                        case ImageFormat.Gif:
                            // GIF needs a palette, so frames are reduced to the web palette.
                            encoder = new GifBitmapEncoder { Palette = BitmapPalettes.WebPalette };
                            localPath += ".gif";
                            break;
                        case ImageFormat.Jpeg:
                            encoder = new JpegBitmapEncoder { QualityLevel = 100 };      // -- Note: 7.0.8u version change (set to the max quality)
                            localPath += ".jpg";
                            break;
                        case ImageFormat.Tiff:
                            encoder = new TiffBitmapEncoder { Compression = TiffCompressOption.None };
                            localPath += ".tiff";
                            break;
                        case ImageFormat.Wmp:
                            // For WMP, Lossless makes the encoder ignore the quality level.
                            encoder = new WmpBitmapEncoder { Lossless = true, QualityLevel = 1 }; // -- Note: 7.0.8u version change (set to the highest quality and lossless)
                            localPath += ".wmp";
                            break;
                        default:
                            encoder = new PngBitmapEncoder();
                            localPath += ".png";
                            break;
                    }

                    using FileStream stream = new(localPath, FileMode.Create, FileAccess.Write);
                    encoder.Frames.Add(BitmapFrame.Create(Desktop));
                    encoder.Save(stream);
                }
            }
        }
        /// <summary>
        /// Text is dropped while the framebuffer is paused or missing, so input only reaches a live
        /// screen.
        /// </summary>
        public void SendText(string text)
        {
            if ((_fb?.IsPaused ?? true) == false && !string.IsNullOrEmpty(text))
            {
                _sh?.SendText(text);
            }
        }
        public bool Start() => _fb?.Start() ?? false;
        public void Stop() => _fb?.Close();

        /// <summary>
        /// The key goes through KeyMap together with the current input language, so
        /// layout-dependent characters map correctly. The event is marked handled only when input
        /// is live.
        /// </summary>
        public ICommand IOnKeyDown => _iOnKeyDown ?? (_iOnKeyDown = new UICommandSemiAsync<KeyEventArgs>(async (p) =>
        {
            if ((_fb?.IsPaused ?? true)== false)
            {
                ModifierKeys modifiers = p.KeyboardDevice.Modifiers;

                if (_sh != null)
                {
                    await _sh.SendMappedKeyEventAsync((int)p.Key, KeyMap.VirtualToObject, _lang, (modifiers & ModifierKeys.Alt) == ModifierKeys.Alt, (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift).ConfigureAwait(true);
                }

                p.Handled = true;
            }
        }));
        public ICommand IOnMouseLeftButtonDown => _iOnMouseLeftButtonDown ?? (_iOnMouseLeftButtonDown = new UICommandSemiAsync<MouseButtonEventArgs>(async (p) =>
        {
            if (p?.OriginalSource is UIElement element)
            {
                if ((_fb?.IsPaused ?? true) == false)
                {
                    _pointerPosition = p.GetPosition(element);

                    if (_sh != null)
                    {
                        // Scales view coordinates to device pixels. Zoom changes only affect the
                        // scale factors, never the device coordinates.
                        await _sh.SendTapAsync((int)(_pointerPosition.X * _scaleX), (int)(_pointerPosition.Y * _scaleY)).ConfigureAwait(true);
                    }

                    p.Handled = true;
                }
            }
        }));
        /// <summary>
        /// This only records the press point and time. The swipe is sent on button release.
        /// </summary>
        public ICommand IOnMouseRightButtonDown => _iOnMouseRightButtonDown ?? (_iOnMouseRightButtonDown = new UICommand<MouseButtonEventArgs>((p) =>
        {
            if (p?.OriginalSource is UIElement element)
            {
                _swipeStart = p.Timestamp;
                _pointerPosition = p.GetPosition(element);
                p.Handled = true;
            }
        }));
        public ICommand IOnMouseRightButtonUp => _iOnMouseRightButtonUp ?? (_iOnMouseRightButtonUp = new UICommandSemiAsync<MouseButtonEventArgs>(async (p) =>
        {
            if (p?.OriginalSource is UIElement element)
            {
                if ((_fb?.IsPaused ?? true) == false)
                {
                    Point releasePoint = p.GetPosition(element);

                    if (_sh != null)
                    {
                        // The swipe duration is the release timestamp minus the press timestamp,
                        // in milliseconds from the WPF event timestamps.
                        await _sh.SendSwipeAsync((int)(_pointerPosition.X * _scaleX), (int)(_pointerPosition.Y * _scaleY), (int)(releasePoint.X * _scaleX), (int)(releasePoint.Y * _scaleY), p.Timestamp - _swipeStart).ConfigureAwait(true);
                    }

                    p.Handled = true;
                }
            }
        }));
        public ICommand IPause => _iPause ?? (_iPause = new UICommand((p) => _fb?.Pause(), (p) => IsAlive && !IsPaused));
        public ICommand IPower => _iPower ?? (_iPower = new UICommandSemiAsync(async (p) =>
                                              {
                                                  if (_sh != null)
                                                  {
                                                      await _sh.SendKeyEventAsync(AKey.POWER, false).ConfigureAwait(true);
                                                  }
                                              }, (p) => IsAlive));
        public ICommand IScreenshot => _iScreenshot ?? (_iScreenshot = new UICommand((p) => Screenshot(), (p) => IsAlive));
        public ICommand ISetFocus => _iSetFocus ?? (_iSetFocus = new UICommand<MouseEventArgs>((p) =>
        {
            // -- Note: 7.0.6b version change (fix - the compare is different than expected - before 7.0.6b the Focus was never used.)
            if (p?.OriginalSource is UIElement element && !element.IsFocused)
            {
                element.Focus();
            }
        }));
        /// <summary>
        /// Start is allowed when the framebuffer is stopped, or when it is alive but paused so it
        /// can resume.
        /// </summary>
        public ICommand IStart => _iStart ?? (_iStart = new UICommand((p) => _fb?.Start(), (p) => !IsAlive || (IsAlive && IsPaused)));
        public ICommand IStop => _iStop ?? (_iStop = new UICommand((p) => _fb?.Close(), (p) => IsAlive));

        // -- Note: 7.0.3c version change (implement event switching (add/remove and set internal state for != null comparision) for event to use optional)
        public event FramebufferPausedEventHandler Paused { add { _eventPaused += value; } remove { if (_eventPaused != null) { _eventPaused -= value; } } }
        public event FramebufferResumedEventHandler Resumed { add { _eventResumed += value; } remove { if (_eventResumed != null) { _eventResumed -= value; } } }
        public event FramebufferStartedEventHandler Started { add { _eventStarted += value; } remove { if (_eventStarted != null) { _eventStarted -= value; } } }
        public event FramebufferStoppedEventHandler Stopped { add { _eventStopped += value; } remove { if (_eventStopped != null) { _eventStopped -= value; } } }
        public event FramebufferUpdatedEventHandler Updated { add { _eventUpdated += value; } remove { if (_eventUpdated != null) { _eventUpdated -= value; } } }

        /// <summary>
        /// Creates the client lazily from the bridge, and only while a device is set. Otherwise it
        /// returns null.
        /// </summary>
        private IADBClient Cache
        {
            get
            {
                lock (syncDevice)
                {
                    if (_cache == null && _device != null)
                    {
                        _cache = _bridge.Instance(_device);
                    }

                    return _cache;
                }
            }
        }

        /// <summary>
        /// Subscribes this model to the current framebuffer. It must be called only once for each
        /// new _fb, or the handlers would fire twice.
        /// </summary>
        private void AssignHandler()
        {
            if (_fb != null)
            {
                _fb.Paused += OnPaused;
                _fb.Resumed += OnResumed;
                _fb.Started += OnStarted;
                _fb.Stopped += OnStopped;
                _fb.Updated += OnUpdated;
                _fb.PropertyChanged += BasePropChanged;
            }
        }
        /// <summary>
        /// Only framebuffer properties with matching names are forwarded, so bindings to FPS,
        /// IsAlive and IsPaused refresh.
        /// </summary>
        private void BasePropChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FPS):
                case nameof(IsAlive):
                case nameof(IsPaused):
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }
        private void InputLangChanged(object sender, InputLanguageEventArgs e) => _lang = e.NewLanguage.TwoLetterISOLanguageName;
        private void OnPaused(object sender, EventArgs e) => _eventPaused?.Invoke(sender, e);
        private void OnResumed(object sender, EventArgs e) => _eventResumed?.Invoke(sender, e);
        /// <summary>
        /// The input shell is created only while the device is in normal device state, and at most
        /// once per start. Stopped disposes it.
        /// </summary>
        private void OnStarted(object sender, EventArgs e)
        {
            // -- Note: 7.0.3s version change (create shell (only in idle/free mode.))
            if ((Cache?.LastState ?? DeviceState.Unknown) == DeviceState.Online)           // -- Note: 7.3.1q version change (just call when idle/free)!
            {
                if (_sh == null)
                {
                    _sh = Cache?.GetShell();
                    _sh?.Start();
                }
            }

            _eventStarted?.Invoke(sender, e);
        }
        private void OnStopped(object sender, EventArgs e)
        {
            // -- Note: 7.0.3s version change (removing the shell!, onstart this is recreated!)
            _sh?.Dispose();
            _sh = null;

            _eventStopped?.Invoke(sender, e);
        }
        /// <summary>
        /// Frames from a framebuffer for another serial are ignored. Drawing is serialised by
        /// syncDraw and marshalled synchronously to the UI thread, so the back buffer is not
        /// written while WPF reads it.
        /// </summary>
        private unsafe void OnUpdated(object sender, EventArgs e)
        {
            if (sender is IFramebuffer framebuffer && framebuffer.ID == Device?.Serial)
            {
                lock (syncDraw)
                {
                    bool colorCorrection = false;

                    _info = framebuffer.BufferInfo;

                    PixelFormat pixelFormat = PixelFormats.Default;

                    // The flag passed to CopyPixelBuffer depends on both the format and
                    // ColorCorrection32Bit. For BGRA it is the inverse of the setting. Unknown
                    // formats leave pixelFormat at Default, and the frame is skipped.
                    switch (_info.ColorFormat)
                    {
                        case ColorFormat.BGRA_8888:
                            pixelFormat = PixelFormats.Bgra32;
                            colorCorrection = !ColorCorrection32Bit;
                            break;
                        case ColorFormat.BGRA_8888V:
                            pixelFormat = PixelFormats.Bgra32;
                            colorCorrection = !ColorCorrection32Bit;
                            break;
                        case ColorFormat.RGB_888:
                            pixelFormat = PixelFormats.Rgb24;
                            colorCorrection = ColorCorrection32Bit;
                            break;
                        case ColorFormat.RGB_565:
                            pixelFormat = PixelFormats.Bgr565;
                            break;
                        case ColorFormat.RGBX_8888:
                            pixelFormat = PixelFormats.Bgra32;
                            colorCorrection = ColorCorrection32Bit;
                            break;
                    }

                    if (pixelFormat != PixelFormats.Default)
                    {
                        // The bitmap, metrics and zoomed size are rebuilt only when the device
                        // resolution changes, for example on the first frame or after rotation.
                        if (_metrics.Width != _info.Width || _metrics.Height != _info.Height)
                        {
                            SynchronizationContext.Send(new SendOrPostCallback((object x) =>
                            {
                                _metrics = new Int32Rect(0, 0, _info.Width, _info.Height);
                                Width = _metrics.Width / 100d * Zoom;
                                Height = (Width * _metrics.Height) / _metrics.Width;
                                Desktop = new WriteableBitmap(_metrics.Width, _metrics.Height, 96d, 96d, pixelFormat, null);

                                OnPropertyChanged(nameof(RealHeight));
                                OnPropertyChanged(nameof(RealWidth));
                            }), null);
                        }

                        SynchronizationContext.Send(new SendOrPostCallback((object x) =>
                        {
                            Desktop.Lock();

                            // The span covers the whole frame size reported by the device, so the
                            // bitmap must already match that size and format. The rebuild above
                            // ensures this.
                            Span<byte> backBuffer = new(Desktop.BackBuffer.ToPointer(), (int)_info.Size);
                            framebuffer.CopyPixelBuffer(backBuffer, colorCorrection);
                            Desktop.AddDirtyRect(_metrics);

                            Desktop.Unlock();
                        }), null);

                        _eventUpdated?.Invoke(sender, e);
                    }
                }
            }
        }
    }
}
