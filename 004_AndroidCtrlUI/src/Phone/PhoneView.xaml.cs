using System.Windows.Controls;

namespace AndroidCtrlUI.Phone
{
	/// <summary>
	/// AndroidCtrlUI's Phone UI, Interaction logic for PhoneView.xaml
	/// </summary>
	public partial class PhoneView : ContentControl
	{
		/// <summary>
		/// The data context declared in XAML creates a PhoneModel that follows DLL selection.
		/// </summary>
		public PhoneView()
		{
			InitializeComponent();
		}
	}
}
