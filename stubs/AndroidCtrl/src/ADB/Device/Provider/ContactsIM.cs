// Stand-in for the Android device control library (AndroidCtrl): an instant messaging address of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// An instant messaging address of a contact.
/// </summary>
public sealed class ContactsIM
{
    public string Data { get; }
}
