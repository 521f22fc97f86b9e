// Stand-in for the Android device control library (AndroidCtrl): the photo of a contact. Plain
// data.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The photo of a contact.
/// </summary>
public sealed class ContactsPhoto
{
    /// <summary>
    /// Gets the image bytes as the database stores them.
    /// </summary>
    public IEnumerable<byte> RawPhoto { get; }
}
