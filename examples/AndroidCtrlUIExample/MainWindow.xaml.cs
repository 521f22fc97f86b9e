using System;
using System.IO;
using System.Windows;
using AndroidCtrl;
using AndroidCtrlUI.Apk;
using AndroidCtrlUI.Explorer;
using AndroidCtrlUI.Phone;
using AndroidCtrlUI.SdkUpdate;

namespace AndroidCtrlUIExample
{
    /// <summary>
    /// Hosts the device selector and the multi-device explorer (with its ADB, Fastboot and shell
    /// menus); the buttons open the other views for the selected device.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MultiExplorerModel _model = new MultiExplorerModel(true, false);

        public MainWindow()
        {
            InitializeComponent();
            _model.Integrations.RemoteDesktop = true;
            _model.Integrations.Shell = true;
            DataContext = _model;
            Closed += (s, e) => _model.Dispose();

            // The host starts adb and the device monitors, as the ADB and Fastboot menus do; each
            // device the monitors report gets an explorer tab.
            _model.ControlMenu.MenuADB.IStartADB.Execute(null);
            _model.ControlMenu.MenuADB.IStartMonitor.Execute(null);
            _model.ControlMenu.MenuFastboot.IStartMonitor.Execute(null);
        }

        private void OnBattery(object sender, RoutedEventArgs e) => Open(d => new AndroidCtrlUI.Battery.Windows.DefaultMonitorWindow(d));

        private void OnContacts(object sender, RoutedEventArgs e) => Open(d => new AndroidCtrlUI.Contacts.Windows.DefaultWindow(d));

        private void OnRemoteDesktop(object sender, RoutedEventArgs e) => Open(d => new AndroidCtrlUI.RemoteDesktop.Windows.DefaultWindow(d));

        private void OnShell(object sender, RoutedEventArgs e) => Open(d => new AndroidCtrlUI.Shell.Windows.DefaultWindow(d));

        private void OnSideload(object sender, RoutedEventArgs e) => Open(d => new AndroidCtrlUI.Sideload.Windows.DefaultWindow(d));

        private void OnInstaller(object sender, RoutedEventArgs e)
        {
            var model = new InstallerModel(_model.SelectedDevice?.Device);
            Host("APK installer", new InstallerView { DataContext = model }, model);
        }

        private void OnPhone(object sender, RoutedEventArgs e)
        {
            // The phone view makes its own model, which follows the device selected in the library.
            var view = new PhoneView();
            Host("Phone", view, view.DataContext as IDisposable);
        }

        private void OnSdkUpdate(object sender, RoutedEventArgs e)
        {
            var model = new SdkUpdaterModel(Path.Combine(AppContext.BaseDirectory, "platform-tools"));
            var window = new AndroidCtrlUI.SdkUpdate.Windows.DefaultWindow(model);
            window.Closed += (s, a) => model.Dispose();
            window.Show();
        }

        /// <summary>
        /// Opens a device window for the device of the selected tab.
        /// </summary>
        private void Open(Func<IDeviceInfo, Window> create)
        {
            if (_model.SelectedDevice?.Device is IDeviceInfo device)
                create(device).Show();
            else
                MessageBox.Show(this, "No device is selected.", Title);
        }

        private void Host(string title, object view, IDisposable model)
        {
            var window = new Window { Title = title, Content = view, Width = 500, SizeToContent = SizeToContent.Height, Owner = this };
            window.Closed += (s, e) => model?.Dispose();
            window.Show();
        }
    }
}
