// Stand-in for the Android device control library (AndroidCtrl): the pixel formats of a device
// frame buffer.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// The pixel format of a device frame buffer, named by byte order.
/// </summary>
public enum ColorFormat
{
    RGBA_8888,

    BGRA_8888,

    /// <summary>
    /// BGRA with the lines stored bottom up.
    /// </summary>
    BGRA_8888V,

    /// <summary>
    /// RGB with an unused fourth byte.
    /// </summary>
    RGBX_8888,

    RGB_888,

    RGB_565
}
