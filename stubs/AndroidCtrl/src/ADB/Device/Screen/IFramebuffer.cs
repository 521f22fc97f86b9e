// Stand-in for the Android device control library (AndroidCtrl): the reader of a device's screen.
// No device is attached in this stand-in, so no client hands this out and nothing implements it.
using System.ComponentModel;

namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// Reads the screen of a device frame by frame; FPS, IsAlive and IsPaused changes are announced
/// through PropertyChanged.
/// </summary>
public interface IFramebuffer : IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// Gets the layout of the last frame.
    /// </summary>
    IFramebufferInfo BufferInfo { get; }

    /// <summary>
    /// Gets the frames read per second.
    /// </summary>
    int FPS { get; }

    /// <summary>
    /// Gets the serial number of the device.
    /// </summary>
    string ID { get; }

    /// <summary>
    /// Gets a value indicating whether frames are read.
    /// </summary>
    bool IsAlive { get; }

    /// <summary>
    /// Gets a value indicating whether reading is paused.
    /// </summary>
    bool IsPaused { get; }

    event FramebufferPausedEventHandler Paused;

    event FramebufferResumedEventHandler Resumed;

    event FramebufferStartedEventHandler Started;

    event FramebufferStoppedEventHandler Stopped;

    /// <summary>
    /// Occurs when a new frame was read.
    /// </summary>
    event FramebufferUpdatedEventHandler Updated;

    /// <summary>
    /// Stops reading.
    /// </summary>
    void Close();

    /// <summary>
    /// Copies the last frame.
    /// </summary>
    /// <param name="destination">Receives <see cref="IFramebufferInfo.Size"/> bytes.</param>
    /// <param name="colorCorrection">True to convert 24 bit pixels to 32 bit order.</param>
    void CopyPixelBuffer(Span<byte> destination, bool colorCorrection);

    /// <summary>
    /// Pauses reading.
    /// </summary>
    void Pause();

    /// <summary>
    /// Starts reading, or resumes it.
    /// </summary>
    /// <returns>True if frames are read.</returns>
    bool Start();
}
