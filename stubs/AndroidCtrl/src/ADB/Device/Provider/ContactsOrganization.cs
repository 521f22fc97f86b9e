// Stand-in for the Android device control library (AndroidCtrl): the organization of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The organization of a contact.
/// </summary>
public sealed class ContactsOrganization
{
    public string Company { get; }
    public string Title { get; }
}
