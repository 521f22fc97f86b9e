// Stand-in for the Android device control library (AndroidCtrl): the layout of a frame of a device
// frame buffer. Plain data; nothing implements it here, as no frame buffer is handed out.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// The layout of a frame.
/// </summary>
public interface IFramebufferInfo
{
    /// <summary>
    /// Gets the pixel format.
    /// </summary>
    ColorFormat ColorFormat { get; }

    /// <summary>
    /// Gets the height in pixels.
    /// </summary>
    int Height { get; }

    /// <summary>
    /// Gets the size of a frame in bytes.
    /// </summary>
    long Size { get; }

    /// <summary>
    /// Gets the width in pixels.
    /// </summary>
    int Width { get; }
}
