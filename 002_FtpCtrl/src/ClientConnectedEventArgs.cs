namespace FtpCtrl;

/// <summary>
/// Client has connected to server event arguments.
/// </summary>
public class ClientConnectedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the client's ID.
    /// </summary>
    public string ID { get; }

    /// <summary>
    /// Initializes a new instance of <see cref="ClientConnectedEventArgs"/>.
    /// </summary>
    /// <param name="clientID">The client's ID.</param>
    public ClientConnectedEventArgs(string clientID)
    {
        // The ID is stored as given; a null or empty ID passes through unchecked.
        ID = clientID;
    }
}
