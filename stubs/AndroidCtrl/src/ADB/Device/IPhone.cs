// Stand-in for the Android device control library (AndroidCtrl): the phone functions of one device.
// No device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device;

/// <summary>
/// The phone functions of one device.
/// </summary>
public interface IPhone
{
    /// <summary>
    /// Adds a contact.
    /// </summary>
    /// <param name="name">The contact's name.</param>
    /// <param name="number">The phone number.</param>
    /// <param name="email">The e-mail address, or null.</param>
    /// <returns>True if the contact was added.</returns>
    bool AddContact(string name, string number, string email);

    /// <summary>
    /// Calls a number.
    /// </summary>
    bool Call(string number);

    /// <summary>
    /// Opens the dialer with a number.
    /// </summary>
    bool Dial(string number);

    /// <summary>
    /// Ends the running call.
    /// </summary>
    bool EndCall();
}
