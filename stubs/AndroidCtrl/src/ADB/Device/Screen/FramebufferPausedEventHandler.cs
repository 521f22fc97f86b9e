// Stand-in for the Android device control library (AndroidCtrl): the handler of a frame buffer that
// paused.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// Handles a frame buffer that paused.
/// </summary>
public delegate void FramebufferPausedEventHandler(object sender, EventArgs e);
