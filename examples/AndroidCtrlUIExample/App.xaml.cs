using System.Windows;
using AndroidCtrlUI.Tools;

namespace AndroidCtrlUIExample
{
    /// <summary>
    /// Loads the texts of the UI library for the current culture, shows the tray icon and opens
    /// the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The texts must be merged before the first view is built.
            Language.AutoLoad();
            TrayNotify.Instance.Init();

            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            TrayNotify.Instance.Dispose();
            base.OnExit(e);
        }
    }
}
