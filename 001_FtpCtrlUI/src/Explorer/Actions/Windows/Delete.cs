/*
 * Dialog that hosts a delete run. It checks the arguments, adds the server to the title from the
 * markup, creates Models.Delete, which starts deleting immediately, and disposes it when the
 * window closes. An empty list passes the null check here but is rejected by the model.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using FtpCtrl.Internal;
using FtpCtrlUI.Explorer.Actions.Models;

namespace FtpCtrlUI.Explorer.Actions.Windows
{
    public sealed partial class Delete : Window
    {
        public Delete(string server, IList<string> todelete, EventHandler? onClose)
        {
            if (string.IsNullOrEmpty(server))
                throw ExFactory.ArgumentNullOrEmpty(nameof(server), typeof(string));

            if (todelete is null)
                throw ExFactory.ArgumentNull(nameof(todelete), typeof(IList<string>));

            if (onClose is not null)
                onClose += OnClose;

            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Title = $"{Title} - ({server})";
            var vm = new Models.Delete(server, todelete, onClose ?? OnClose);
            Closed += (s, e) => vm?.Dispose();
            DataContext = vm;
        }

        private void OnClose(object? sender, EventArgs e)
        {
            // Invoke is needed because the model raises the callback from its worker thread.
            Dispatcher.Invoke(new Action(() => Close()));
        }
    }
}
