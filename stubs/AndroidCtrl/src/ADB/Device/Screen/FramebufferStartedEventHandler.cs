// Stand-in for the Android device control library (AndroidCtrl): the handler of a frame buffer that
// started.
namespace AndroidCtrl.ADB.Device.Screen;

/// <summary>
/// Handles a frame buffer that started.
/// </summary>
public delegate void FramebufferStartedEventHandler(object sender, EventArgs e);
