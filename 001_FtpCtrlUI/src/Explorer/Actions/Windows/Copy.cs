/*
 * Dialog that hosts one copy or move. It checks the arguments, titles itself with the action and
 * server, and creates the Models.Copy view model, which starts the transfer at once, then disposes
 * that model when the window closes. The model raises its close callback from its worker thread,
 * and the callback ends in OnClose, which runs Close on the window's dispatcher.
 */
#nullable enable
using System;
using System.Windows;
using FtpCtrl.Internal;
using FtpCtrlUI.Explorer.Actions.Models;

namespace FtpCtrlUI.Explorer.Actions.Windows
{
    public sealed partial class Copy : Window
    {
        public Copy(string server, string? sender, string receiver, string destDirName, string[] data, bool moveElements, EventHandler? onClose)
        {
            if (string.IsNullOrEmpty(server))
                throw ExFactory.ArgumentNullOrEmpty(nameof(server), typeof(string));

            if (string.IsNullOrEmpty(receiver))
                throw ExFactory.ArgumentNullOrEmpty(nameof(receiver), typeof(string));

            if (string.IsNullOrEmpty(destDirName))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destDirName), typeof(string));

            if (data is null)
                throw ExFactory.ArgumentNull(nameof(data), typeof(string[]));

            // A caller's handler gets OnClose appended, so the dialog closes after the caller is
            // notified; with no handler, OnClose is used alone.
            if (onClose is not null)
                onClose += OnClose;

            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Title = $"{Internal.Helper.GetString(moveElements ? "general_move" : "general_copy")} - ({server})";
            var vm = new Models.Copy(server, sender, receiver, destDirName, data, moveElements, onClose ?? OnClose);
            Closed += (s, e) => vm?.Dispose();
            DataContext = vm;
        }

        private void OnClose(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => Close()));
        }
    }
}
