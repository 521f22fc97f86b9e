// Stand-in for the Android device control library (AndroidCtrl): an interactive shell on a device.
// No device is attached in this stand-in, so no client hands this out and nothing implements it.
using AndroidCtrl.ADB.Device.Input;

namespace AndroidCtrl.ADB.Device.Shell;

/// <summary>
/// An interactive shell on a device; it also sends input events.
/// </summary>
public interface IShell : IDisposable
{
    #region Properties

    /// <summary>
    /// Gets the exit code; valid once <see cref="HasExited"/> is true.
    /// </summary>
    int ExitCode { get; }

    /// <summary>
    /// Gets the time the shell exited.
    /// </summary>
    DateTime ExitTime { get; }

    /// <summary>
    /// Gets a value indicating whether the shell exited.
    /// </summary>
    bool HasExited { get; }

    /// <summary>
    /// Gets the process ID of the shell.
    /// </summary>
    int ID { get; }

    /// <summary>
    /// Gets the time the shell started.
    /// </summary>
    DateTime StartTime { get; }

    /// <summary>
    /// Gets the protocol version the shell runs with.
    /// </summary>
    ShellVersion Version { get; }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the shell exited.
    /// </summary>
    event EventHandler ClosedEventHandler;

    /// <summary>
    /// Occurs for each line the shell wrote to its error stream.
    /// </summary>
    event EventHandler<ShellDataEventArgs> ErrorEventHandler;

    /// <summary>
    /// Occurs for each line the shell wrote to its output stream.
    /// </summary>
    event EventHandler<ShellDataEventArgs> OutputEventHandler;

    #endregion

    #region Methods

    /// <summary>
    /// Sends a key event ("input keyevent").
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="longPress">True for a long press.</param>
    Task SendKeyEventAsync(AKey key, bool longPress);

    /// <summary>
    /// Translates a key of this computer and sends it.
    /// </summary>
    /// <param name="key">The WPF virtual key.</param>
    /// <param name="map">The translation.</param>
    /// <param name="twoLetterLanguage">The input language, e.g. "de".</param>
    /// <param name="alt">True while Alt is held.</param>
    /// <param name="shift">True while Shift is held.</param>
    Task SendMappedKeyEventAsync(int key, KeyMap map, string twoLetterLanguage, bool alt, bool shift);

    /// <summary>
    /// Sends a swipe ("input swipe").
    /// </summary>
    /// <param name="duration">The duration in milliseconds.</param>
    Task SendSwipeAsync(int x1, int y1, int x2, int y2, int duration);

    /// <summary>
    /// Sends a tap ("input tap").
    /// </summary>
    Task SendTapAsync(int x, int y);

    /// <summary>
    /// Types text ("input text").
    /// </summary>
    void SendText(string text);

    /// <summary>
    /// Starts the shell.
    /// </summary>
    /// <returns>True if the shell runs.</returns>
    bool Start();

    /// <summary>
    /// Waits for the shell to exit.
    /// </summary>
    /// <param name="milliseconds">The longest wait.</param>
    /// <returns>True if the shell exited.</returns>
    bool WaitForExit(int milliseconds);

    /// <summary>
    /// Writes bytes to the shell's input.
    /// </summary>
    void Write(byte[] buffer, int offset, int count);

    /// <summary>
    /// Writes a line to the shell's input.
    /// </summary>
    void WriteLine(string line);

    #endregion
}
