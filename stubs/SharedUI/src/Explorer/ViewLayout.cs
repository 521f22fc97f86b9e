// Stand-in for the missing SharedUI UI helper library: layouts of an explorer view.
namespace SharedUI.Explorer
{
    /// <summary>
    /// The layout an explorer view is shown in.
    /// </summary>
    public enum ViewLayout
    {
        MULTIEXPLORER,
        Diagram
    }
}
