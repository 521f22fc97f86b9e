// Stand-in for the missing SharedUI UI helper library: layouts of a list view.
namespace SharedUI.Explorer
{
    /// <summary>
    /// The layout a list view shows its rows in.
    /// </summary>
    public enum ListLayout
    {
        Details
    }
}
