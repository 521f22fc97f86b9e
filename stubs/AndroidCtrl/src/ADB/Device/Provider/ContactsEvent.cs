// Stand-in for the Android device control library (AndroidCtrl): an event (e.g. a birthday) of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// An event (e.g. a birthday) of a contact.
/// </summary>
public sealed class ContactsEvent
{
    public string StartDate { get; }
}
