/*
 * Dialog showing the properties of one FTP directory or file. The element decides the title suffix
 * and which Models.Properties constructor builds the data context. A caller's close handler, if
 * any, gets OnClose appended so the window closes after the handler runs.
 */
#nullable enable
using System;
using System.Windows;
using FtpCtrl.Internal;
using FtpCtrlUI.Explorer.Actions.Models;

namespace FtpCtrlUI.Explorer.Actions.Windows
{
    public partial class Properties : Window
    {
        public Properties(object? element, EventHandler? onClose)
        {
            if (onClose is not null)
                onClose += OnClose;

            InitializeComponent();
            Owner = Application.Current.MainWindow;

            if (element is FtpCtrl.IO.FDirectoryInfo dir)
            {
                Title = $"{Title} {dir.Name}";
                DataContext = new Models.Properties(dir, onClose ?? OnClose);
            }
            else if (element is FtpCtrl.IO.FFileInfo file)
            {
                Title = $"{Title} {file.Name}";
                DataContext = new Models.Properties(file, onClose ?? OnClose);
            }
            else
            {
                // Any other element, including null, throws after InitializeComponent has already
                // run.
                throw ExFactory.Argument(nameof(element), $"The provided object is no {typeof(FtpCtrl.IO.FDirectoryInfo)} or {typeof(FtpCtrl.IO.FFileInfo)}.");
            }
        }

        private void OnClose(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => Close()));
        }
    }
}
