/*
 * Declares the event delegate types for client connected, disconnected, removed and selected
 * notifications, each taking the sender and its matching event-args type.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FtpCtrl
{
  public delegate void ClientConnectedEventHandler(object sender, ClientConnectedEventArgs e);

  public delegate void ClientDisconnectedEventHandler(object sender, ClientDisconnectedEventArgs e);

  public delegate void ClientRemovedEventHandler(object sender, ClientRemovedEventArgs e);

  public delegate void ClientSelectedEventHandler(object sender, ClientSelectedEventArgs e);
}
