using AndroidCtrl;

namespace AndroidCtrlUI.RemoteDesktop
{
    /// <summary>
    /// Opens a remote desktop for a device; the default handler shows a new
    /// <see cref="Windows.DefaultWindow"/>.
    /// </summary>
    /// <param name="device">The device to mirror.</param>
    public delegate void RemoteDesktopWindow(IDeviceInfo device);
}
