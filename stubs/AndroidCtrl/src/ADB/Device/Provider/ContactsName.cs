// Stand-in for the Android device control library (AndroidCtrl): the name of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The name of a contact.
/// </summary>
public sealed class ContactsName
{
    public string DisplayName { get; }

    public string FamilyName { get; }

    public string GivenName { get; }

    public string MiddleName { get; }

    public string PhoneticFamilyName { get; }

    public string PhoneticGivenName { get; }

    public string PhoneticMiddleName { get; }

    public string Prefix { get; }

    public string Suffix { get; }
}
