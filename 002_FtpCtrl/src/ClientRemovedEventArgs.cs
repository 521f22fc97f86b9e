namespace FtpCtrl;

/// <summary>
/// Client is removed event arguments.
/// </summary>
public class ClientRemovedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the client's ID.
    /// </summary>
    public string ID { get; }

    /// <summary>
    /// Initializes a new instance of <see cref="ClientRemovedEventArgs"/>.
    /// </summary>
    /// <param name="clientID">The client's ID.</param>
    public ClientRemovedEventArgs(string clientID)
    {
        // Stored unchecked; FtpManager raises this with the key that was removed.
        ID = clientID;
    }
}
