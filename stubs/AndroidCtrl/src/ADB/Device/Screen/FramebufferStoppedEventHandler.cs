// Stand-in for the Android device control library (AndroidCtrl): the handler of a frame buffer that
// stopped.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// Handles a frame buffer that stopped.
/// </summary>
public delegate void FramebufferStoppedEventHandler(object sender, EventArgs e);
