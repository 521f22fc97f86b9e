// Stand-in for the Android device control library (AndroidCtrl): an event (e.g. a birthday) of a contact. Plain data;
// no field of it is read from C#.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// An event (e.g. a birthday) of a contact.
/// </summary>
public sealed class ContactsEvent
{
}
