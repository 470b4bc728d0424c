using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The file-type choice before a scan starts; its DataContext is a ScanPageViewModel.
	/// </summary>
	public sealed partial class ScanTypeView : UserControl
	{
		public ScanTypeView()
		{
			InitializeComponent();
		}
	}
}
