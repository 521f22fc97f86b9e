// Stand-in for the Android device control library (AndroidCtrl): a phone number of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// A phone number of a contact.
/// </summary>
public sealed class ContactsPhone
{
    public string Number { get; }
}
