/*
 * Runs one copy or move of a list of paths between an FTP server and the local disk on a
 * background task, and exposes its progress for binding. The constructor checks and normalises the
 * two sides, takes the server's TransferManager and starts the worker at once, so the work begins
 * as soon as the object exists. The worker walks the paths in order and updates Element. Transfer
 * messages reach ElementList through TransferEventHandler on the dispatcher. When the worker ends
 * or fails, it waits 2.5 seconds and raises the close callback unless _closed is already set. The
 * Cancel command and Dispose share one CancellationTokenSource, which the loop checks before each
 * item.
 */
#nullable enable
using System;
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
using IO = System.IO;

namespace FtpCtrlUI.Explorer.Actions.Models
{
	public sealed class Copy : INotify, IDisposable
	{
		/// <summary>
		/// Backing field of Element; it holds the zero-based position of the item being handled,
		/// counted over non-empty paths only.
		/// </summary>
		private int _element;
		/// <summary>
		/// Set by whichever of Dispose or the worker's closing block runs first, so only that one
		/// carries out the close steps.
		/// </summary>
		private bool _closed;
		private bool _disposed;
		/// <summary>
		/// Normalised by the constructor to "local" or "ftp"; null or empty input means local.
		/// </summary>
		private string? _sender;
		private string _receiver;
		/// <summary>
		/// Not readonly because a local target that names an existing file is replaced by that
		/// file's directory before copying.
		/// </summary>
		private string _destination;
		private readonly string[] _data;
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
		/// <summary>
		/// Transfer manager of the chosen server; Dispose disposes it and clears the field.
		/// </summary>
		private FtpCtrl.IO.TransferManager? _cache;
		private FtpCtrl.IO.ITransferMessage? _currentElement;
		private Task? _copy;
		private ICommand? _iCancel;
		private event EventHandler? _onClose;

		/// <summary>
		/// Holds only messages in the Transfer state, appended on the dispatcher in arrival order.
		/// </summary>
		public ObservableCollection<FtpCtrl.IO.ITransferMessage> ElementList { get; } = new ObservableCollection<FtpCtrl.IO.ITransferMessage>();

		public Copy(string server, string? sender, string receiver, string destDirName, string[] data, bool moveElements, EventHandler? onClose)
		{
			if (string.IsNullOrEmpty(server))
				throw ExFactory.ArgumentNull(nameof(server), typeof(string));

			// sender may be null or empty, which is treated as local, but otherwise must be
			// exactly "ftp" or "local".
			if (!string.IsNullOrEmpty(sender) && sender != "ftp" && sender != "local")
				throw ExFactory.Argument(nameof(sender), $"The provided {typeof(string)} is not valid. Only null, ftp and local are allowed.");

			// An empty receiver passes this null check and is rejected by the next test instead,
			// because it is neither "ftp" nor "local".
			_receiver = receiver ?? throw ExFactory.ArgumentNullOrEmpty(nameof(receiver), typeof(string));

			if (receiver != "ftp" && receiver != "local")
				throw ExFactory.Argument(nameof(receiver), $"The provided {typeof(string)} is not valid. Only ftp and local are allowed.");

			if (string.IsNullOrEmpty(destDirName))
				throw ExFactory.ArgumentNullOrEmpty(nameof(destDirName), typeof(string));

			_data = data ?? throw ExFactory.ArgumentNull(nameof(data), typeof(string[]));

			_closed = false;
			_onClose = onClose;
			// Fixed at the array length, including empty entries that the worker skips; with three
			// paths Element runs 0, 1, 2 while Elements stays 3.
			Elements = data.Length;
			IsMoving = moveElements;
			_destination = destDirName;
			_cache = FtpCtrl.FtpManager.Instance(server).IO.TransferManager;
			_sender = sender == "local" || string.IsNullOrEmpty(sender) ? "local" : "ftp";
			// Sender and Receiver are display texts looked up with the "explorer_copy_" prefix and
			// the normalised side name.
			Sender = Helper.GetString("explorer_copy_", _sender);
			Receiver = Helper.GetString("explorer_copy_", _receiver);
			// Starts the worker last, after every field it reads has been set.
			DoCopy();
		}

		/// <summary>
		/// Sets _closed before cancelling, so the worker's closing block does not raise the close
		/// callback afterwards. A running worker gets up to 2.5 seconds to stop before the token
		/// source is disposed, and later calls do nothing but repeat GC.SuppressFinalize.
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				if (!_closed && _cts is not null)
				{
					_closed = true;

					if (_copy is not null && !_copy.IsCompleted && !_copy.IsFaulted && !_cts.IsCancellationRequested)
					{
						_cts.Cancel();
						_copy.Wait(2500);
					}

					_cts.Dispose();
				}

				// The transfer manager is disposed even when the worker had already finished.
				_cache?.Dispose();
				_cache = null;
				_onClose = null;
				ElementList.Clear();
				_disposed = true;
			}

			GC.SuppressFinalize(this);
		}

		public FtpCtrl.IO.ITransferMessage? CurrentElement
		{
			get => _currentElement;
			private set
			{
				// Compared by reference, so setting the same message object twice notifies only
				// once.
				if (!ReferenceEquals(_currentElement, value))
				{
					_currentElement = value;
					OnPropertyChanged(nameof(CurrentElement));
				}
			}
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
		public bool IsMoving { get; }
		public string Receiver { get; }
		public string? Sender { get; }

		/// <summary>
		/// LongRunning hints that the loop should get a dedicated thread rather than a pool thread.
		/// When both sides are local, none of the branches matches, so no item is handled and the
		/// worker goes straight to closing.
		/// </summary>
		private void DoCopy()
		{
			_copy = Task.Factory.StartNew(async () =>
			{
				var index = 0;

				try
				{
					// Receiver is ftp
					if (_receiver == "ftp")
					{
						// Sender is ftp
						if (_sender == "ftp")
						{
							// Iterate all paths to copy
							foreach (var item in _data)
							{
								// Cancellation is checked only between items; inside an item, only
								// the transfer calls that take _cts.Token can react to it.
								if (_cts.IsCancellationRequested)
									break;

								if (string.IsNullOrEmpty(item))
									continue;

								// Each path is tried first as a directory and only then as a file;
								// a path that is neither is skipped without a message.
								Element = index++;

								// is directory
								if (_cache!.DirectoryInfo(item) is FtpCtrl.IO.FDirectoryInfo directory && directory.Exists)
								{
									// Skips an item whose destination path equals its own path,
									// because moving or copying a folder onto itself would fail or be
									// pointless.
									if (item != FtpCtrl.IO.UPath.Combine(_destination, directory.Name, FtpCtrl.IO.UPath.DirectorySeparator))
									{
										// A move stays on the server; only a copy goes through
										// local temporary storage.
										if (IsMoving)
											directory.MoveTo(FtpCtrl.IO.UPath.Combine(_destination, directory.Name, FtpCtrl.IO.UPath.DirectorySeparator), TransferEventHandler);
										else
										{
											// FTP has no copy on the server, so a copy is pulled into a local
											// temporary folder and pushed from there.
											var temp = IO.Directory.CreateTempSubdirectory();
											// The push runs only when the pull returns true, and
											// the temporary folder is deleted recursively
											// whichever way the pull turns out.
											if (directory.PullTo(temp, TransferEventHandler, _cts.Token))
												_cache.DirectoryInfo(FtpCtrl.IO.UPath.Combine(_destination, directory.Name)).PushFrom(temp, TransferEventHandler, _cts.Token);
											temp.Delete(true);
										}
									}
								}
								// is file
								else if (_cache.FileInfo(item) is FtpCtrl.IO.FFileInfo file && file.Exists)
								{
									// Files are compared without the trailing separator that
									// directory targets get.
									if (item != FtpCtrl.IO.UPath.Combine(_destination, file.Name))
									{
										if (IsMoving)
											file.MoveTo(FtpCtrl.IO.UPath.Combine(_destination, file.Name), TransferEventHandler);
										else
										{
											// GetTempFileName creates an empty file, which the
											// pull fills and Delete removes afterwards.
											var temp = new IO.FileInfo(IO.Path.GetTempFileName());
											if (file.PullTo(temp, TransferEventHandler, _cts.Token))
												_cache.FileInfo(FtpCtrl.IO.UPath.Combine(_destination, file.Name)).PushFrom(temp, TransferEventHandler, _cts.Token);
											temp.Delete();
										}
									}
								}
							}
						}
						// Sender  is local
						else
						{
							// Iterate all paths to copy
							foreach (var item in _data)
							{
								if (_cts.IsCancellationRequested)
									break;

								if (string.IsNullOrEmpty(item))
									continue;

								// Local sources are tested with System.IO, and each upload target
								// is the destination joined with the item's own name.
								Element = index++;

								// is directory
								if (IO.Directory.Exists(item))
								{
									var dir = new IO.DirectoryInfo(item);

									// For a move, the local source is deleted only after PushFrom
									// returns true, so an upload that returns false leaves it in
									// place.
									if (_cache!.DirectoryInfo(FtpCtrl.IO.UPath.Combine(_destination, dir.Name)).PushFrom(dir, TransferEventHandler, _cts.Token))
										if (IsMoving)
											dir.Delete(true);
								}
								// is file
								else if (IO.File.Exists(item))
								{
									var file = new IO.FileInfo(item);

									if (_cache!.FileInfo(FtpCtrl.IO.UPath.Combine(_destination, file.Name)).PushFrom(file, TransferEventHandler, _cts.Token))
										if (IsMoving)
											file.Delete();
								}
							}
						}
					}
					// receiver is local
					else if (_receiver == "local")
					{
						// check if the destination is a file
						if (IO.File.Exists(_destination))
						{
							// Example: a destination of C:\dl\a.txt becomes C:\dl, so the
							// downloaded items land beside that file.
							var file = new IO.FileInfo(_destination);
							_destination = file.DirectoryName!; // get directory
						}

						// sender is ftp
						if (_sender == "ftp")
						{
							// copy all from ftp to local
							foreach (var item in _data)
							{
								if (_cts.IsCancellationRequested)
									break;

								if (string.IsNullOrEmpty(item))
									continue;

								Element = index++;

								// is directory
								if (_cache!.DirectoryInfo(item) is FtpCtrl.IO.FDirectoryInfo directory && directory.Exists)
								{
									// The remote name is normalised with UPath.NormalizePath, and
									// the joined path goes through Helper.CheckFreeLocalPath
									// before the pull; for a move, the remote item is deleted only
									// when PullTo returns true.
									if (directory.PullTo(new IO.DirectoryInfo(Helper.CheckFreeLocalPath(IO.Path.Combine(_destination, FtpCtrl.IO.UPath.NormalizePath(directory.Name)))), TransferEventHandler, _cts.Token))
										if (IsMoving)
											directory.Delete();
								}
								// is file
								else if (_cache.FileInfo(item) is FtpCtrl.IO.FFileInfo file && file.Exists)
								{
									if(file.PullTo(new IO.FileInfo(Helper.CheckFreeLocalPath(IO.Path.Combine(_destination, FtpCtrl.IO.UPath.NormalizePath(file.Name)))), TransferEventHandler, _cts.Token))
										if (IsMoving)
											file.Delete();
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A failed call ends the loop; the error is shown and the dialog still closes below.
					Application.Current?.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error)));
				}

				// Reached after success, cancellation or an error. The 2.5-second delay keeps the
				// final state visible before the callback runs, and the token source is disposed
				// here too.
				if (!_closed)
				{
					_closed = true;
					await Task.Delay(2500).ConfigureAwait(false);
					_onClose?.Invoke(null, EventArgs.Empty);
					_cts.Dispose();
				}
			}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		private void TransferEventHandler(object? sender, FtpCtrl.IO.FileTransferEventArgs e)
		{
			// Only messages in the Transfer state are listed; the collection is bound to the UI,
			// so it is updated on the dispatcher. The worker does not wait for it, since Dispose
			// waits on the UI thread for the worker.
			if (e.Message.State == FtpCtrl.IO.TransferState.Transfer)
			{
				Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
				{
					CurrentElement = e.Message;
					ElementList.Add(e.Message);
				}));
			}
		}

		/// <summary>
		/// Created on first read; it cancels the shared token source at most once, and the loop
		/// notices this before the next item.
		/// </summary>
		public ICommand ICancel
			=> _iCancel ?? (_iCancel = new UICommand((p) =>
			{
				if (_cts?.IsCancellationRequested == false)
					_cts.Cancel(false);
			},
			(p) => _cts is not null));
	}
}
