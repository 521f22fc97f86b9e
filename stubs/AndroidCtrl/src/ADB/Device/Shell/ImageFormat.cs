// Stand-in for the Android device control library (AndroidCtrl): the file formats a screenshot can
// be saved in. It lives here and not beside the frame buffer (Screen), so that it never meets
// System.Drawing.Imaging.ImageFormat in a file that imports both.
namespace AndroidCtrl.ADB.Device.Shell;

/// <summary>
/// The file format of a screenshot; <see cref="Default"/> is PNG.
/// </summary>
public enum ImageFormat
{
    Default,

    Bmp,

    Gif,

    Jpeg,

    Tiff,

    Wmp
}
