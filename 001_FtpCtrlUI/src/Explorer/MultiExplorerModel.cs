/*
 * Hosts several FTP sessions side by side, each an Explorer keyed by a client ID that FtpManager
 * also tracks. The shared Connector, created in multi mode with its disconnect button hidden,
 * calls RegisterClient after registering a client. RegisterClient builds the Explorer, hands it
 * the layout, tree sync, copy handlers and window callbacks held here, and adds it to Clients. A
 * session's close command, UnregisterClient and Dispose each dispose the Explorer and remove its
 * client from FtpManager. Clients itself serves as the lock for list changes, while copy handlers
 * and selection use their own locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FtpCtrl;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.Tools;
using SharedUI.XTools;
using FtpCtrlUI.Explorer.Models;

namespace FtpCtrlUI.Explorer
{
	public sealed class MultiExplorerModel : FtpCtrl.Internal.INotify, IDisposable
	{
		#region Variables

		private bool _disposed;

		private bool _syncTreeView;
		private bool _useDllSelection;

		private Models.Explorer _selectedClient;
		private DeleteWindow _deleteWindowHandler;
		private PropertiesWindow _propertiesWindowHandler;

		private ViewLayout _layout = ViewLayout.MULTIEXPLORER;

		/// <summary>
		/// Holds at most one handler per sender. RegisterClient replays these handlers into each
		/// Explorer it creates.
		/// </summary>
		private readonly List<CopyHandler> _copyHandler = new List<CopyHandler>();
		private readonly object syncCopyHandler = new object();
		private readonly object syncSelectedClient = new object();

		#endregion
		#region Properties

		public ObservableCollection<Models.Explorer> Clients { get; } = new ObservableCollection<Models.Explorer>();

		public MultiExplorerModel() : this(false)
		{
		}

		/// <summary>
		/// When useDllSelection is true, every change of SelectedClient is mirrored into
		/// FtpManager's selection.
		/// </summary>
		public MultiExplorerModel(bool useDllSelection)
		{
			_useDllSelection = useDllSelection;
			Connector = new Connector(this) { ShowDisconnect = false };
		}

		#endregion

		#region Methods

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				lock (Clients)
				{
					foreach (Models.Explorer e in Clients)
					{
						// The ID is read before Dispose because it is still needed afterwards to
						// remove the client from FtpManager.
						string id = e.ID;
						e?.Dispose();
						FtpManager.Remove(id);
					}
					Clients.Clear();
				}
			}
			GC.SuppressFinalize(this);
		}

		#endregion

		#region PropertyChanged

		public Models.Explorer SelectedClient
		{
			get
			{
				lock (syncSelectedClient)
				{
					return _selectedClient;
				}
			}
			set
			{
				lock (syncSelectedClient)
				{
					if (_selectedClient != value)
					{
						_selectedClient = value;
						OnPropertyChanged(nameof(SelectedClient));

						if (UseDllSelection)
						{
							// A null selection, or one without an ID, clears FtpManager's
							// selection by calling Select with no argument.
							if (_selectedClient?.ID is not null)
							{
								FtpManager.Select(_selectedClient.ID);
							}
							else
							{
								FtpManager.Select();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Only Explorers registered after a change take the new value; sessions already in Clients
		/// keep theirs.
		/// </summary>
		public ViewLayout Layout
		{
			get { return _layout; }
			set
			{
				if (_layout != value)
				{
					_layout = value;
					OnPropertyChanged(nameof(Layout));

				}
			}
		}
		/// <summary>
		/// Like Layout, this is copied only into sessions created afterwards.
		/// </summary>
		public bool SyncTreeView
		{
			get { return _syncTreeView; }
			set
			{
				if (_syncTreeView != value)
				{
					_syncTreeView = value;
					OnPropertyChanged(nameof(SyncTreeView));
				}
			}
		}
		public bool UseDllSelection
		{
			get { return _useDllSelection; }
			set
			{
				if (_useDllSelection != value)
				{
					_useDllSelection = value;
					OnPropertyChanged(nameof(UseDllSelection));
				}
			}
		}
		public Connector Connector { get; }

		/// <summary> Registers Action for deleting handling. </summary>
		public DeleteWindow WindowDelete
		{
			get { return _deleteWindowHandler; }
			set
			{
				if (_deleteWindowHandler != value)
				{
					_deleteWindowHandler = value;
				}
			}
		}
		/// <summary> Registers Action for properties view handling. </summary>
		public PropertiesWindow WindowProperties
		{
			get { return _propertiesWindowHandler; }
			set
			{
				if (_propertiesWindowHandler != value)
				{
					_propertiesWindowHandler = value;
				}
			}
		}

		#endregion

		#region Register/Unregister

		/// <summary> Registers target actions for listing immediately before copying. </summary>
		/// <param name="sender"> The send key of target object. </param>
		/// <param name="dataType"> The transfered data type. </param>
		/// <param name="action"> The target function which is must be called. </param>
		public void RegisterCopyHandler(string sender, Type dataType, CopyWindow action)
		{
			if (string.IsNullOrEmpty(sender))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(sender), typeof(string));
			}
			if (dataType == null)
			{
				throw ExFactory.ArgumentNull(nameof(dataType), typeof(Type));
			}
			if (action == null)
			{
				throw ExFactory.ArgumentNull(nameof(action), typeof(CopyWindow));
			}

			lock (syncCopyHandler)
			{
				// Replaces an earlier handler from the same sender, so the list keeps one entry
				// per sender. Explorers already in Clients are not given the new handler.
				for (int i = 0; i < _copyHandler.Count; i++)
				{
					if (_copyHandler[i].Sender == sender)
					{
						_copyHandler.Remove(_copyHandler[i]);
						break;
					}
				}
				_copyHandler.Add(new CopyHandler(sender, dataType, action));
			}
		}
		/// <summary>
		/// Returns false for an empty ID or one already in Clients, and true once a new Explorer is
		/// added. The first session added while nothing is selected becomes the selection.
		/// </summary>
		public bool RegisterClient(string clientID)
		{
			if (!string.IsNullOrEmpty(clientID))
			{
				lock (Clients)
				{
					foreach (var c in Clients)
					{
						if (clientID == c.ID)
						{
							return false;
						}
					}

					var explorer = new Models.Explorer(false, clientID)
					{
						Layout = this.Layout,
						SyncTreeView = this.SyncTreeView,
					};
					// The close command captures this Explorer and removes it by ID through
					// UnregisterClient.
					explorer.IClose = new UICommand(p => { UnregisterClient(explorer.ID); });

					// Taken while Clients is locked, so the lock order here is Clients first, then
					// syncCopyHandler.
					lock (syncCopyHandler)
					{
						for (int i = 0; i < _copyHandler.Count; i++)
						{
							explorer.RegisterCopyHandler(_copyHandler[i].Sender, _copyHandler[i].DataType, _copyHandler[i].Action);
						}
					}

					// Window callbacks are passed on only when set, leaving the Explorer's own
					// values untouched otherwise.
					if (WindowDelete != null)
					{
						explorer.WindowDelete = WindowDelete;
					}
					if (WindowProperties != null)
					{
						explorer.WindowProperties = WindowProperties;
					}

					Clients.Add(explorer);
					if (SelectedClient == null && Clients.Count > 0)
					{
						SelectedClient = Clients[0];
					}
					return true;
				}
			}
			return false;
		}

		/// <summary> Unregisters target copy handling. </summary>
		public void UnregisterCopyHandler(string sender)
		{
			if (string.IsNullOrEmpty(sender))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(sender), typeof(string));
			}

			// Removes that sender's entry if present; an unknown sender is ignored.
			lock (syncCopyHandler)
			{
				for (int i = 0; i < _copyHandler.Count; i++)
				{
					if (_copyHandler[i].Sender == sender)
					{
						_copyHandler.Remove(_copyHandler[i]);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Returns true after removing and disposing the session with that ID, and false for an
		/// empty or unknown ID.
		/// </summary>
		public bool UnregisterClient(string clientID)
		{
			if (!string.IsNullOrEmpty(clientID))
			{
				lock (Clients)
				{
					Models.Explorer removedSelected = null;
					for (int i = 0; i < Clients.Count; i++)
					{
						if (Clients[i].ID == clientID)
						{
							// The selected session is remembered before removal so the first
							// remaining session (or none, after the last) can take its place.
							if (SelectedClient == Clients[i])
							{
								removedSelected = Clients[i];
							}

							Clients[i].Dispose();
							Clients.Remove(Clients[i]);
							FtpManager.Remove(clientID);

							if (removedSelected != null)
							{
								SelectedClient = Clients.Count > 0 ? Clients[0] : null;
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion
	}
}
