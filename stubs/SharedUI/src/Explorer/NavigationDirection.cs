// Stand-in for the missing SharedUI UI helper library: history directions of an address bar.
namespace SharedUI.Explorer
{
    /// <summary>
    /// The direction an address bar moves in its history.
    /// </summary>
    public enum NavigationDirection
    {
        Back,
        Forward,

        // Other spelling of Back.
        Backward = Back
    }
}
