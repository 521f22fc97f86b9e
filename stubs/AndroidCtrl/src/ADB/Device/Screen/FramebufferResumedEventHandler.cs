// Stand-in for the Android device control library (AndroidCtrl): the handler of a frame buffer that
// resumed.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// Handles a frame buffer that resumed.
/// </summary>
public delegate void FramebufferResumedEventHandler(object sender, EventArgs e);
