using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// Creating a disk image; its DataContext is a MirrorScanViewModel.
	/// </summary>
	public sealed partial class MirrorScanView : UserControl
	{
		public MirrorScanView()
		{
			InitializeComponent();
		}
	}
}
