// Stand-in for the Android device control library (AndroidCtrl): a website of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// A website of a contact.
/// </summary>
public sealed class ContactsWebsite
{
    public string Url { get; }
}
