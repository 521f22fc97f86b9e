// Stand-in for the Android device control library (AndroidCtrl): a postal address of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// A postal address of a contact.
/// </summary>
public sealed class ContactsPostalAddress
{
    public string FormattedAddress { get; }
}
