namespace FtpCtrl;

/// <summary>
/// Client has disconnected from server event arguments.
/// </summary>
public class ClientDisconnectedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the client's ID.
    /// </summary>
    public string ID { get; }

    /// <summary>
    /// Initializes a new instance of <see cref="ClientDisconnectedEventArgs"/>.
    /// </summary>
    /// <param name="clientID">The client's ID.</param>
    public ClientDisconnectedEventArgs(string clientID)
    {
        // The ID is stored as given, with no check, so handlers may receive null or empty IDs.
        ID = clientID;
    }
}
