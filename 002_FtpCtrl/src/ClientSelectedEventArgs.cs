namespace FtpCtrl;

/// <summary>
/// The client selection was changed event arguments.
/// </summary>
public class ClientSelectedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the client's ID.
    /// </summary>
    public string ID { get; }

    /// <summary>
    /// Initializes a new instance of <see cref="ClientSelectedEventArgs"/>.
    /// </summary>
    /// <param name="clientID">The client's ID.</param>
    public ClientSelectedEventArgs(string clientID)
    {
        // FtpManager passes string.Empty here when nothing is selected, so handlers should test
        // for empty rather than null.
        ID = clientID;
    }
}
