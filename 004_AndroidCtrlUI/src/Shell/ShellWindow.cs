using AndroidCtrl;

namespace AndroidCtrlUI.Shell;

/// <summary>
/// Opens a shell for a device; the default handler shows a new <see cref="Windows.DefaultWindow"/>.
/// </summary>
/// <param name="device">The device to open the shell on.</param>
public delegate void ShellWindow(IDeviceInfo device);
