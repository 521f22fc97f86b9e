namespace AndroidCtrlUI.Contacts
{
    /// <summary>
    /// The name part the contacts are sorted by.
    /// </summary>
    public enum SortType
    {
        DisplayName,
        Prefix,
        GivenName,
        MiddleName,
        FamilyName,
        Suffix,
        PhoneticGivenName,
        PhoneticMiddleName,
        PhoneticFamilyName,
        Nickname
    }
}
