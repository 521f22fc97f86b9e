// Stand-in for the Android device control library (AndroidCtrl): a relation to another person of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// A relation to another person of a contact.
/// </summary>
public sealed class ContactsRelation
{
    public string Name { get; }
}
