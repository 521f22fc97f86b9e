// Stand-in for the Android device control library (AndroidCtrl): the contacts database of one
// device, read with sqlite3 on the device. No device is attached in this stand-in, so nothing
// implements this interface.
namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// The contacts database of one device. <see cref="LoadData"/> reads it; the getters then answer
/// from what was read and give null where a contact has no such data.
/// </summary>
public interface IContactsProvider
{
    /// <summary>
    /// Gets or sets the path of the sqlite3 program on the device.
    /// </summary>
    string SQLitePath { get; set; }

    IEnumerable<ContactsPostalAddress>? GetAddresses(long id);

    /// <summary>
    /// Gets the IDs of all contacts.
    /// </summary>
    IEnumerable<long> GetContactIDs();

    IEnumerable<ContactsEmail>? GetEmails(long id);

    IEnumerable<ContactsEvent>? GetEvents(long id);

    IEnumerable<ContactsIM>? GetIMs(long id);

    ContactsName? GetName(long id);

    ContactsNickname? GetNickname(long id);

    ContactsNote? GetNote(long id);

    ContactsOrganization? GetOrganization(long id);

    IEnumerable<ContactsPhone>? GetPhoneNumbers(long id);

    ContactsPhoto? GetPhoto(long id);

    IEnumerable<ContactsRelation>? GetRelations(long id);

    IEnumerable<ContactsSipAddress>? GetSipAddresses(long id);

    IEnumerable<ContactsWebsite>? GetWebsites(long id);

    /// <summary>
    /// Reads the contacts database of the device.
    /// </summary>
    /// <returns>True if it was read.</returns>
    bool LoadData();
}
