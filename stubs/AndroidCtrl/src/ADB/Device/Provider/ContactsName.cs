// Stand-in for the Android device control library (AndroidCtrl): the name of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The name of a contact.
/// </summary>
public sealed class ContactsName
{
    public string DisplayName { get; init; }

    public string FamilyName { get; init; }

    public string GivenName { get; init; }

    public string MiddleName { get; init; }

    public string PhoneticFamilyName { get; init; }

    public string PhoneticGivenName { get; init; }

    public string PhoneticMiddleName { get; init; }

    public string Prefix { get; init; }

    public string Suffix { get; init; }
}
