// Stand-in for the Android device control library (AndroidCtrl): an e-mail address of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// An e-mail address of a contact.
/// </summary>
public sealed class ContactsEmail
{
    public string Address { get; }
}
