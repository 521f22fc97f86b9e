// Stand-in for the Android device control library (AndroidCtrl): a SIP address of a contact. Plain data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// A SIP address of a contact.
/// </summary>
public sealed class ContactsSipAddress
{
    public string SipAddress { get; }
}
