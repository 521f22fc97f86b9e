#nullable enable
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using FtpCtrl.Internal;
using FtpCtrl.IO;
using FtpCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.XTools;

namespace FtpCtrlUI.Explorer.Actions.Models
{
	/// <summary>
	/// View model of the properties dialog of one remote folder or file: it shows the listing data,
	/// renames the item and changes its permissions. The close event is raised with this model as
	/// sender, so the caller can read <see cref="IsSaved"/>.
	/// </summary>
	public sealed class Properties : INotify
	{
		private bool _closed;
		private bool _saved = true;
		private string? _editName;
		private string? _permission;
		private bool _chmodOR, _chmodOW, _chmodOE, _chmodOS;
		private bool _chmodGR, _chmodGW, _chmodGE, _chmodGS;
		private bool _chmodPR, _chmodPW, _chmodPE, _chmodPS;
		private readonly FFileSystemInfo _info;
		private ICommand? _iApply;
		private ICommand? _iCancel;
		private ICommand? _iOk;
		private ICommand? _iRefresh;
		private event EventHandler? _onClose;

		public Properties(FDirectoryInfo directoryInfo, EventHandler? onClose)
			: this(directoryInfo ?? throw ExFactory.ArgumentNull(nameof(directoryInfo), typeof(FDirectoryInfo)), ElementType.FOLDER, onClose)
		{
		}

		public Properties(FFileInfo fileInfo, EventHandler? onClose)
			: this(fileInfo ?? throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(FFileInfo)), ElementType.FILE, onClose)
		{
		}

		private Properties(FFileSystemInfo info, ElementType fallback, EventHandler? onClose)
		{
			_info = info;
			_onClose = onClose;
			// The cached entry kind converts by cast; without a cache the kind of the info object is
			// used.
			ID = info.GetCache() is IFileSystemCache cache ? (ElementType)cache.ID : fallback;
			// Loads the current values from the server; the dialog starts as saved.
			IRefresh.Execute(null);
		}

		public BitmapSource Icon => Helper.GetIcon(ID, _info.Name);

		public ElementType ID { get; }

		/// <summary>
		/// True while there are no unapplied edits.
		/// </summary>
		public bool IsSaved
		{
			get => _saved;
			private set
			{
				if (_saved != value)
				{
					_saved = value;
					OnPropertyChanged(nameof(IsSaved));
				}
			}
		}

		public string? Group => _info.Group;

		/// <summary>
		/// The listing time of the item (the server reports the modification time).
		/// </summary>
		public DateTime LastWriteTime => _info.CreationTime;

		/// <summary>
		/// The edited name; any change marks the dialog unsaved.
		/// </summary>
		public string? Name
		{
			get => _editName;
			set
			{
				if (_editName != value)
				{
					IsSaved = false;
					_editName = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		public string? Owner => _info.Owner;

		public string Path => _info.FullName;

		/// <summary>
		/// The permissions as nine characters, e.g. "rwxr-xr-x"; the Chmod flags follow it.
		/// </summary>
		public string? Permission
		{
			get => _permission;
			private set
			{
				if (_permission != value)
				{
					_permission = value;
					SelectChmodBoxes();
					OnPropertyChanged(nameof(Permission));
				}
			}
		}

		public long Size => _info.Size;

		public string? SymPath => _info.SymbolicPath;

		public string? Type => _info.Type;

		#region Chmod

		public bool ChmodOR { get => _chmodOR; set => SetChmod(ref _chmodOR, value, nameof(ChmodOR)); }
		public bool ChmodOW { get => _chmodOW; set => SetChmod(ref _chmodOW, value, nameof(ChmodOW)); }
		public bool ChmodOE { get => _chmodOE; set => SetChmod(ref _chmodOE, value, nameof(ChmodOE)); }
		public bool ChmodOS { get => _chmodOS; set => SetChmod(ref _chmodOS, value, nameof(ChmodOS)); }
		public bool ChmodGR { get => _chmodGR; set => SetChmod(ref _chmodGR, value, nameof(ChmodGR)); }
		public bool ChmodGW { get => _chmodGW; set => SetChmod(ref _chmodGW, value, nameof(ChmodGW)); }
		public bool ChmodGE { get => _chmodGE; set => SetChmod(ref _chmodGE, value, nameof(ChmodGE)); }
		public bool ChmodGS { get => _chmodGS; set => SetChmod(ref _chmodGS, value, nameof(ChmodGS)); }
		public bool ChmodPR { get => _chmodPR; set => SetChmod(ref _chmodPR, value, nameof(ChmodPR)); }
		public bool ChmodPW { get => _chmodPW; set => SetChmod(ref _chmodPW, value, nameof(ChmodPW)); }
		public bool ChmodPE { get => _chmodPE; set => SetChmod(ref _chmodPE, value, nameof(ChmodPE)); }
		public bool ChmodPS { get => _chmodPS; set => SetChmod(ref _chmodPS, value, nameof(ChmodPS)); }

		/// <summary>
		/// Sets a flag and rebuilds <see cref="Permission"/> from all flags, which marks the dialog
		/// unsaved. The special bit shows as 's' for owner and group and 't' for others, and only
		/// with the matching execute flag: owner rwx with special, group r-x, others r-- gives
		/// "rwsr-xr--".
		/// </summary>
		private void SetChmod(ref bool field, bool value, string name)
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(name);
				IsSaved = false;
				Permission = new string(new[]
				{
					_chmodOR ? 'r' : '-', _chmodOW ? 'w' : '-', _chmodOE ? (_chmodOS ? 's' : 'x') : '-',
					_chmodGR ? 'r' : '-', _chmodGW ? 'w' : '-', _chmodGE ? (_chmodGS ? 's' : 'x') : '-',
					_chmodPR ? 'r' : '-', _chmodPW ? 'w' : '-', _chmodPE ? (_chmodPS ? 't' : 'x') : '-',
				});
			}
		}

		/// <summary>
		/// Sets the flags from a nine-character <see cref="Permission"/>; other forms (e.g. "0755")
		/// leave them as they are.
		/// </summary>
		private void SelectChmodBoxes()
		{
			if (_permission is not { Length: 9 } p)
				return;

			ChmodOR = p[0] == 'r';
			ChmodOW = p[1] == 'w';
			ChmodOE = p[2] == 'x' || p[2] == 's';
			ChmodOS = p[2] == 's';
			ChmodGR = p[3] == 'r';
			ChmodGW = p[4] == 'w';
			ChmodGE = p[5] == 'x' || p[5] == 's';
			ChmodGS = p[5] == 's';
			ChmodPR = p[6] == 'r';
			ChmodPW = p[7] == 'w';
			ChmodPE = p[8] == 'x' || p[8] == 't';
			ChmodPS = p[8] == 't';
		}

		#endregion

		#region Commands

		/// <summary>
		/// Renames the item and then changes its permissions, each only if edited; each failure is
		/// reported and resets the edited value. The dialog counts as saved only if all succeeded.
		/// </summary>
		public ICommand IApply => _iApply ??= new UICommandSemiAsync(async p =>
		{
			bool allSucceeded = true;
			string? name = Name;
			if (!string.IsNullOrEmpty(name) && name != _info.Name)
			{
				if (await Task.Run(() => _info.Rename(name)).ConfigureAwait(true))
				{
					await Task.Run(_info.Refresh).ConfigureAwait(true);
					NotifyUI();
				}
				else
				{
					Name = _info.Name;
					MessageBox.Show(Helper.GetString("error_rename_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
					allSucceeded = false;
				}
			}

			string? permission = Permission;
			if (!string.IsNullOrEmpty(permission) && permission != _info.Permission)
			{
				if (await Task.Run(() => _info.Chmod(permission)).ConfigureAwait(true))
				{
					await Task.Run(_info.Refresh).ConfigureAwait(true);
					NotifyUI();
				}
				else
				{
					Permission = _info.Permission;
					MessageBox.Show(Helper.GetString("error_set_permission_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
					allSucceeded = false;
				}
			}

			IsSaved = allSucceeded;
		}, p => !IsSaved);

		/// <summary>
		/// Closes the dialog without applying.
		/// </summary>
		public ICommand ICancel => _iCancel ??= new UICommand(p => Close());

		/// <summary>
		/// Applies the edits and closes the dialog if all succeeded.
		/// </summary>
		public ICommand IOk => _iOk ??= new UICommandSemiAsync(async p =>
		{
			if (!IsSaved)
				await ((UICommandSemiAsync)IApply).ExecuteAsync(null).ConfigureAwait(true);
			if (IsSaved)
				Close();
		});

		/// <summary>
		/// Reads the item from the server again and drops unapplied edits.
		/// </summary>
		public ICommand IRefresh => _iRefresh ??= new UICommandSemiAsync(async p =>
		{
			await Task.Run(_info.Refresh).ConfigureAwait(true);
			_editName = _info.Name;
			Permission = _info.Permission;
			NotifyUI();
			// Loading the permission flags marks the dialog unsaved, so IsSaved is set last.
			IsSaved = true;
		});

		#endregion

		/// <summary>
		/// Raises the close event once, with this model as sender.
		/// </summary>
		private void Close()
		{
			if (!_closed)
			{
				_closed = true;
				_onClose?.Invoke(this, EventArgs.Empty);
			}
		}

		private void NotifyUI()
		{
			OnPropertyChanged(nameof(Icon));
			OnPropertyChanged(nameof(Group));
			OnPropertyChanged(nameof(LastWriteTime));
			OnPropertyChanged(nameof(Name));
			OnPropertyChanged(nameof(Owner));
			OnPropertyChanged(nameof(Path));
			OnPropertyChanged(nameof(Permission));
			OnPropertyChanged(nameof(Size));
			OnPropertyChanged(nameof(SymPath));
			OnPropertyChanged(nameof(Type));
		}
	}
}
