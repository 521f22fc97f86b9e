// Stand-in for the Android device control library (AndroidCtrl): the handler of transfer messages.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// Receives the messages of a transfer.
/// </summary>
public delegate void FileTransferEventHandler(object sender, FileTransferEventArgs e);
