/*
 * Hosts a sideload model bound to one given device, with the device serial appended to the title.
 * The model ignores global selection and is disposed when the window starts closing.
 */
using System.Windows;

using AndroidCtrl;
using AndroidCtrl.Internal;

namespace AndroidCtrlUI.Sideload.Windows
{
	public partial class DefaultWindow : Window
	{
		#region Constructor
		public DefaultWindow(IDeviceInfo device)
		{
			if (device == null)
				throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
			InitializeComponent();
			Title = $"{Title} - {device.Serial}";
			SideloadModel vm = new SideloadModel(false, device);

			Closing += delegate
			{
				vm?.Dispose();
			};
			DataContext = vm;
		}
		#endregion
	}
}
