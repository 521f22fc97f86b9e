// Stand-in for the Android device control library (AndroidCtrl): the organization of a contact. Plain data;
// no field of it is read from C#.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The organization of a contact.
/// </summary>
public sealed class ContactsOrganization
{
}
