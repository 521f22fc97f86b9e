using FtpCtrl;
using FtpCtrlUI.Internal;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FtpCtrlUI.Explorer.Models
{
	public sealed class TreeViewItem : SharedUI.Explorer.Base.TreeViewItemBase<TreeViewItem, TreeView>
	{
		private const string ROOT = "/ (Root)";

		private string _editName;

		private bool _isRename;

		private readonly object syncReader = new();

		private FtpCtrl.IO.FDirectoryInfo _di;

		private ICommand _iOnMouseLeftButtonUp;

		private ICommand _iOnMouseMove;

		/// <summary>
		/// Initializes a new instance from FDirectoryInfo.
		/// </summary>
		/// <param name="directoryInfo"> An instance of FDirectoryInfo. </param>
		/// <param name="parent"> Parent Item.</param>
		/// <param name="rootmodel"> An instance of TreeView. </param>
		/// <exception cref="ArgumentNullException"> If directoryInfo is null. </exception>
		public TreeViewItem(FtpCtrl.IO.FDirectoryInfo directoryInfo, TreeViewItem parent, TreeView rootmodel) : base(rootmodel)
		{
			Parent = parent;
			_di = directoryInfo ?? throw FtpCtrl.Internal.ExFactory.ArgumentNull(nameof(directoryInfo), typeof(FtpCtrl.IO.FDirectoryInfo));
			var cachetype = _di.GetCache()?.ID;
			ID = cachetype is null ? SharedUI.Explorer.ElementType.Local : SharedUI.Explorer.ElementType.Remote;
		}

		/// <summary>
		/// Initializes the instance for "/" and ExplorerItem.Root.
		/// </summary>
		/// <param name="rootmodel"> An instance of TreeView. </param>
		/// <exception cref="NullReferenceException"> If instances of Host or Cache are not set. </exception>
		internal TreeViewItem(TreeView rootmodel) : base(rootmodel)
		{
			ID = SharedUI.Explorer.ElementType.Root;
			_di = base.RootModel.BaseModel.Cache.IO.DirectoryInfo(FtpCtrl.IO.UPath.DirectorySeparator);

			IsSelected = true;
			ExpandInternal();
		}

		/// <summary>
		/// Gets a ftpctrl instance.
		/// </summary>
		public object CacheObject
		{
			get => _di;
		}

		/// <summary>
		/// ContextMenu entrys.
		/// </summary>
		public override IEnumerable<object> ContextMenu
		{
			get
			{
				int height = 16, width = 16;

				// Commands
				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local || ID == SharedUI.Explorer.ElementType.Root)
				{
					yield return new System.Windows.Controls.MenuItem()
					{
						Command = RootModel.IRefresh,
						Header = Helper.GetString("general_refresh"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/refresh.ico")
						}
					};
					yield return new System.Windows.Controls.Separator();
				}

				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local)
				{
					yield return new System.Windows.Controls.MenuItem()
					{
						Command = RootModel.ICut,
						Header = Helper.GetString("general_cut"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/cut.ico")
						}
					};
				}

				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local)
				{
					yield return new System.Windows.Controls.MenuItem()
					{
						Command = RootModel.ICopy,
						Header = Helper.GetString("general_copy"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/copy.ico")
						}
					};

					yield return new System.Windows.Controls.MenuItem()
					{
						Command = RootModel.IPaste,
						Header = Helper.GetString("general_paste"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/paste.ico")
						}
					};
					yield return new System.Windows.Controls.Separator();
				}

				if (ID != SharedUI.Explorer.ElementType.Root)
				{
					yield return new System.Windows.Controls.MenuItem()
					{
						IsEnabled = false,
						Header = Helper.GetString("explorer_contextitem_createshortcut"),
					};
				}

				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local)
				{
					yield return new System.Windows.Controls.MenuItem()
					{
						Command = RootModel.IDelete,
						Header = Helper.GetString("general_delete"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/delete.ico")
						}
					};

					yield return new System.Windows.Controls.MenuItem()
					{
						Command = IRename,
						Header = Helper.GetString("explorer_contextitem_rename"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/rename.ico")
						}
					};
				}

				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local || ID == SharedUI.Explorer.ElementType.Root)
				{
					yield return new System.Windows.Controls.Separator();
					var newItem = new System.Windows.Controls.MenuItem() { Header = Helper.GetString("explorer_contextitem_new") };

					newItem.Items.Add(new System.Windows.Controls.MenuItem()
					{
						Command = RootModel.ICreate,
						CommandParameter = SharedUI.Explorer.CreationMode.Directory,
						Header = Helper.GetString("explorer_contextitem_new_sub_folder"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/folderup.ico")
						}
					});

					newItem.Items.Add(new System.Windows.Controls.MenuItem()
					{
						IsEnabled = false,
						Command = RootModel.ICreate,
						CommandParameter = SharedUI.Explorer.CreationMode.Link,
						Header = Helper.GetString("explorer_contextitem_new_sub_shortcut"),
						Icon = new Image()
						{
							Height = height,
							Width = width,
							Source = Helper.GetImage("SharedUI", "ui/folderup.ico")
						}
					});

					yield return newItem;
				}

				yield return new System.Windows.Controls.Separator();
				yield return new System.Windows.Controls.MenuItem()
				{
					Command = RootModel.IProperties,
					Header = Helper.GetString("explorer_contextitem_properties")
				};
			}
		}

		/// <summary>
		/// Gets or sets whether the name is editable or not.
		/// </summary>
		public override bool IsRename
		{
			get => _isRename;
			set
			{
				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local)
				{
					if (_isRename != value)
					{
						_editName = value ? Name : string.Empty;
						_isRename = value;
						OnPropertyChanged(nameof(IsRename));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the (ftpctrl) name.
		/// </summary>
		public override string Name
		{
			get
			{
				if (IsRename)
				{
					return _editName;
				}

				return ID != SharedUI.Explorer.ElementType.Root ? _di.Name : ROOT;
			}
			set
			{
				if (_editName != value)
				{
					_editName = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		/// <summary>
		/// Gets a complete path.
		/// </summary>
		public override string Path
		{
			get => _di.FullName;
		}

		/// <summary>
		/// Gets a symbolic path.
		/// </summary>
		public override string SymPath
		{
			get => _di.SymbolicPath;
		}

		/// <summary>
		/// Reloads the child directories of this item.
		/// </summary>
		/// <param name="cancellationToken">A CancellationToken from "Explorer".</param>
		[SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
		public override void Refresh(CancellationToken cancellationToken)
		{
			if (RootModel.BaseModel.IsBusy != ListingMode.None)
			{
				return;
			}

			if (RootModel.BaseModel.Cache.IsConnected)
			{
				lock (syncReader)
				{
					IsExpanding = true;
					RootModel.SetBusy(true);
					RootModel.BaseModel.IsBusy = ListingMode.TreeViewItem;

					try
					{
						lock (ChildrenSyncObject)
						{
							Children.Clear();
						}

						// Steps to ListDir (on each listing)
						// 1. Create an instance for FDirectoryInfo
						// 2. Create an instance for TreeViewItem
						// 3. Add to Model.Child

						foreach (FtpCtrl.IO.FDirectoryInfo di in _di.GetDirectories(cancellationToken))
						{
							if (cancellationToken.IsCancellationRequested)
							{
								break;
							}

							var item = new TreeViewItem(di, this, RootModel);

							lock (ChildrenSyncObject)
							{
								Children.Add(item);
							}
						}

						if (!cancellationToken.IsCancellationRequested)
						{
							if (Children.Count > 0)
							{
								Sort(cancellationToken);
							}

							RootModel.SetBusy(false);
						}
					}
					catch
					{
						// A failed listing clears the busy indicator as a finished one does.
						RootModel.SetBusy(false);
						throw;
					}
					finally
					{
						RootModel.BaseModel.IsBusy = ListingMode.Done;
						IsExpanding = false;
					}
				}
			}
		}

		/// <summary>
		/// Saves the new name and renames the object.
		/// </summary>
		/// <returns> True if the object have been renamed, otherwise false. </returns>
		public override bool RenameSave()
		{
			if (IsRename)
			{
				#region OldItem = NewItem

				var nameUnchanged = false;

				if (ID == SharedUI.Explorer.ElementType.Remote || ID == SharedUI.Explorer.ElementType.Local)
				{
					nameUnchanged = _di.Name == _editName;
				}

				if (nameUnchanged)
				{
					IsRename = false;
					return true;
				}

				#endregion OldItem = NewItem

				#region Reject \/*"

				if (!string.IsNullOrEmpty(_editName) && !Regex.IsMatch(_editName, @"(\\|\/|\*|\"")", RegexOptions.Singleline))
				{
					string oldPath = _di.FullName;

					if (_di.Rename(_editName))
					{
						_di.Refresh();
						IsRename = false;
						NotifyUI();

						#region Cache

						// update parent direcotries
						Parent?.Sort(CancellationToken.None);

						// refresh this item only if is expanded or has children
						if (IsExpanded || (Children.Count > 0 && Children[0] != null))
						{
							Refresh(CancellationToken.None);
						}

						RootModel.BaseModel.ListView.SyncItemCache(oldPath, _di);

						#endregion Cache

						return true;
					}
				}

				#endregion Reject \/*"
			}

			return false;
		}

		public override ICommand IOnMouseLeftButtonUp
		{
			get => _iOnMouseLeftButtonUp ?? (_iOnMouseLeftButtonUp = new SharedUI.XTools.UICommand<MouseButtonEventArgs>(
					(MouseButtonEventArgs p) =>
					{
						if (IsSelected && !IsRename)
						{
							RootModel.BaseModel.NavigateTo(Path);
						}
					}));
		}

		public override ICommand IOnMouseMove
		{
			get => _iOnMouseMove ?? (_iOnMouseMove = new SharedUI.XTools.UICommand<MouseEventArgs>(
					(MouseEventArgs p) =>
					{
						if (p?.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename)
						{
							return;
						}

						Vector diff = DragStartPoint - p.GetPosition(null);
						if (p.LeftButton is MouseButtonState.Pressed)
						{
							if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance)
							{
								var data = new DataObject();
								data.SetData(DataFormats.Text, "ftp");
								data.SetData(RootModel.BaseModel.ID);
								data.SetData(DataFormats.FileDrop, new string[] { Path });

								DragDrop.DoDragDrop(p.Source as DependencyObject, data, DragDropEffects.Copy | DragDropEffects.Move);
							}
						}
					}));
		}

		public override bool Equals(TreeViewItem item)
		{
			if (item is null)
			{
				return false;
			}

			return base.Equals(item) && CacheObject == item.CacheObject;
		}

		public override int GetHashCode()
		{
			return (base.GetHashCode() * 263) + CacheObject?.GetHashCode() ?? 0;
		}

		internal void Expand()
		{
			ExpandInternal();
		}

		internal void UpdateCache(FtpCtrl.IO.FDirectoryInfo directoryInfo)
		{
			if (directoryInfo.FullName != Path)
			{
				_di = directoryInfo;
			}

			NotifyUI();
		}
	}
}
