namespace AndroidCtrlUI.Contacts
{
    /// <summary>
    /// The direction the contacts are sorted in.
    /// </summary>
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
