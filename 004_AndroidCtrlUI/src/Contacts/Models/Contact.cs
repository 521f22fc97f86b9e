/*
 * Holds one contact read from a device's contacts provider by its ID. The constructor fetches the
 * name, nickname, organization, photo, note and each list of details once through the given
 * client, so building a contact costs many provider calls and its data is a snapshot that does not
 * refresh. Setting IsSelected to true reports the contact to its owning ContactsModel as the
 * selected item.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Provider;
using SharedUI.Base;
using SharedUI.Tools;

namespace AndroidCtrlUI.Contacts.Models;

public sealed class Contact : INotify
{
    private bool _isSelected;
    /// <summary>
    /// Required; it receives this contact as SelectedItem whenever the contact becomes selected.
    /// </summary>
    private readonly ContactsModel _rootModel;

    /// <summary>
    /// Each detail list starts empty and is replaced only when the provider returns a non-null
    /// result, so bindings never see a null collection.
    /// </summary>
    public ObservableCollection<ContactsEmail> Emails { get; private set; } = new();
    public ObservableCollection<ContactsEvent> Events { get; private set; } = new();
    /// <summary>
    /// The initial -1 is always overwritten by the constructor.
    /// </summary>
    public long ID { get; } = -1;
    public ObservableCollection<ContactsIM> IMs { get; private set; } = new();
    public ObservableCollection<ContactsPhone> PhoneNumbers { get; private set; } = new();
    public ObservableCollection<ContactsPostalAddress> PostalAddresses { get; private set; } = new();
    public ObservableCollection<ContactsRelation> Relations { get; private set; } = new();
    public ObservableCollection<ContactsSipAddress> SipAddresses { get; private set; } = new();
    public ObservableCollection<ContactsWebsite> Websites { get; private set; } = new();

    /// <summary>
    /// rootModel is checked before any provider call, so a null rootModel throws before the device
    /// is contacted; cache is used as given.
    /// </summary>
    public Contact(long id, ContactsModel rootModel, IADBClient cache)
    {
        _rootModel = rootModel ?? throw ExFactory.ArgumentNull(nameof(rootModel), typeof(ContactsModel));

        // Every detail is read through the client of the load that made this contact, so all of
        // them come from the same device.
        ID = id;
        Name = cache.Device.Provider.Contacts.GetName(id);
        Nickname = cache.Device.Provider.Contacts.GetNickname(id);
        Organization = cache.Device.Provider.Contacts.GetOrganization(id);

        // Without a photo, Image stays null; otherwise the raw photo bytes are copied into an
        // array and decoded.
        if (cache.Device.Provider.Contacts.GetPhoto(id) is { } photo)
        {
            Image = ImgConverter.HexToImage(photo.RawPhoto.ToArray());
        }

        Note = cache.Device.Provider.Contacts.GetNote(id);

        // contact data
        var phoneNumbers = cache.Device.Provider.Contacts.GetPhoneNumbers(id);
        if (phoneNumbers != null)
        {
            PhoneNumbers = new(phoneNumbers);
        }

        var sipAddresses = cache.Device.Provider.Contacts.GetSipAddresses(id);
        if (sipAddresses != null)
        {
            SipAddresses = new(sipAddresses);
        }

        var emails = cache.Device.Provider.Contacts.GetEmails(id);
        if (emails != null)
        {
            Emails = new(emails);
        }

        var ims = cache.Device.Provider.Contacts.GetIMs(id);
        if (ims != null)
        {
            IMs = new(ims);
        }

        var websites = cache.Device.Provider.Contacts.GetWebsites(id);
        if (websites != null)
        {
            Websites = new(websites);
        }

        var postalAddresses = cache.Device.Provider.Contacts.GetAddresses(id);
        if (postalAddresses != null)
        {
            PostalAddresses = new(postalAddresses);
        }

        var events = cache.Device.Provider.Contacts.GetEvents(id);
        if (events != null)
        {
            Events = new(events);
        }

        var relations = cache.Device.Provider.Contacts.GetRelations(id);
        if (relations != null)
        {
            Relations = new(relations);
        }
    }

    #region Properties

    public BitmapSource? Image { get; private set; }

    /// <summary>
    /// Setting it to true updates the root model before PropertyChanged is raised; setting it to
    /// false leaves the root model's SelectedItem unchanged.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                if (_isSelected)
                {
                    _rootModel.SelectedItem = this;
                }

                OnPropertyChanged();
            }
        }
    }

    public ContactsName? Name { get; private set; }
    public ContactsNickname? Nickname { get; private set; }
    public ContactsNote? Note { get; private set; }
    public ContactsOrganization? Organization { get; private set; }

    #endregion
}
