// Stand-in for the Android device control library (AndroidCtrl): the nickname of a contact. Plain
// data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The nickname of a contact.
/// </summary>
public sealed class ContactsNickname
{
    public string Nickname { get; }
}
