// Stand-in for the Android device control library (AndroidCtrl): the handler of a frame buffer that
// read a frame.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// Handles a frame buffer that read a frame.
/// </summary>
public delegate void FramebufferUpdatedEventHandler(object sender, EventArgs e);
