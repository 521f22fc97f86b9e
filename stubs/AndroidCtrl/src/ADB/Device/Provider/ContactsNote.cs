// Stand-in for the Android device control library (AndroidCtrl): the note of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The note of a contact.
/// </summary>
public sealed class ContactsNote
{
    public string Note { get; }
}
