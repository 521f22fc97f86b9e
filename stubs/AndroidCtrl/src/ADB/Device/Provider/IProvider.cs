// Stand-in for the Android device control library (AndroidCtrl): the content providers of one
// device. No device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The content providers of one device.
/// </summary>
public interface IProvider
{
    /// <summary>
    /// Gets the contacts provider.
    /// </summary>
    IContactsProvider Contacts { get; }
}
