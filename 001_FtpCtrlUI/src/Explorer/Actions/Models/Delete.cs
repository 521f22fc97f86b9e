/*
 * Deletes a list of FTP paths one by one on a background task and exposes its progress for
 * binding. The constructor rejects an empty list, takes the server's TransferManager and starts
 * the worker immediately. For each path the worker sets Element and CurrentElement and deletes a
 * directory if one exists there, otherwise a file. Messages in the Transfer state go into
 * ElementList on the dispatcher. After finishing, failing or being cancelled, it waits 2.5 seconds
 * and raises the close callback; Dispose and the Cancel command share the token source the loop
 * checks.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.Internal;
using FtpCtrlUI.Internal;
using SharedUI.Tools;
using SharedUI.XTools;
using ExFactory = SharedUI.Tools.ExFactory;

namespace FtpCtrlUI.Explorer.Actions.Models
{
	public sealed class Delete : INotify, IDisposable
	{
		private int _element;
		private bool _closed;
		private bool _disposed;
		private string? _currentElement;
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
		private Task? _delete;
		private FtpCtrl.IO.TransferManager? _cache;
		/// <summary>
		/// Holds the caller's list itself, not a copy, so Dispose clearing it empties the list the
		/// caller passed in.
		/// </summary>
		private IList<string> _toDelete;
		private ICommand? _iCancel;
		private event EventHandler? _onClose;

		public ObservableCollection<FtpCtrl.IO.ITransferMessage> ElementList { get; } = new ObservableCollection<FtpCtrl.IO.ITransferMessage>();

		public Delete(string server, IList<string> todelete, EventHandler? onClose)
		{
			if (string.IsNullOrEmpty(server))
				throw ExFactory.ArgumentNullOrEmpty(nameof(server), typeof(string));

			if (todelete == null || todelete.Count == 0)
				throw ExFactory.ArgumentNullOrEmpty(nameof(todelete), typeof(IList<string>));

			_closed = false;
			_onClose = onClose;
			_toDelete = todelete;
			Elements = _toDelete.Count;
			_cache = FtpCtrl.FtpManager.Instance(server).IO.TransferManager;
			DoDelete();
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				if (_cts is not null)
				{
					// A running worker is cancelled and given up to 5 seconds before the token
					// source is disposed.
					if (_delete is not null && !_delete.IsCompleted && !_delete.IsFaulted && !_cts.IsCancellationRequested)
					{
						_cts.Cancel(false);
						_delete.Wait(5000);
					}

					_cts.Dispose();
				}

				if (_cache is not null)
				{
					_cache.Dispose();
					_cache = null;
				}

				_delete = null;

				_toDelete?.Clear();
				ElementList?.Clear();
				_disposed = true;
			}

			GC.SuppressFinalize(this);
		}

		public int Element
		{
			get => _element;
			private set
			{
				if (_element != value)
				{
					_element = value;
					OnPropertyChanged(nameof(Element));
				}
			}
		}

		public int Elements { get; }

		public string? CurrentElement
		{
			get => _currentElement;
			private set
			{
				if (_currentElement != value)
				{
					_currentElement = value;
					OnPropertyChanged(nameof(CurrentElement));
				}
			}
		}

		private void DoDelete()
		{
			// DenyChildAttach keeps tasks started inside the lambda from attaching to this one.
			_delete = Task.Factory.StartNew(async () =>
			{
				var index = 0;
				try
				{
					foreach (var item in _toDelete)
					{
						if (_cts.IsCancellationRequested)
							break;

						// Element counts from one, so three paths show 1, 2, 3 against an Elements
						// of 3.
						Element = ++index;
						CurrentElement = item;

						// A directory delete gets the token so it can stop part way; a file delete
						// does not.
						if (_cache!.DirectoryInfo(item) is FtpCtrl.IO.FDirectoryInfo directory && directory.Exists)
						{
							directory.Delete(TransferEventHandler, _cts.Token);
						}
						else if (_cache.FileInfo(item) is FtpCtrl.IO.FFileInfo file && file.Exists)
						{
							file.Delete(TransferEventHandler);
						}
					}
				}
				catch (Exception ex)
				{
					// A failed call ends the loop; the error is shown and the dialog still closes below.
					Application.Current?.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error)));
				}

				// The delay keeps the final progress visible for 2.5 seconds before the close
				// callback runs.
				if (!_closed)
				{
					_closed = true;
					await Task.Delay(2500).ConfigureAwait(false);
					_onClose?.Invoke(null, EventArgs.Empty);
				}
			}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}

		private void TransferEventHandler(object? sender, FtpCtrl.IO.FileTransferEventArgs e)
		{
			// The worker does not wait for the dispatcher, since Dispose waits on the UI thread for
			// the worker.
			if (e.Message.State == FtpCtrl.IO.TransferState.Transfer)
			{
				Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
				{
					ElementList.Add(e.Message);
				}));
			}
		}

		public ICommand ICancel
			=> _iCancel ?? (_iCancel = new UICommand((p) =>
			{
				if (_cts?.IsCancellationRequested == false)
					_cts.Cancel(false);
			},
			(p) => _cts is not null));
	}
}
