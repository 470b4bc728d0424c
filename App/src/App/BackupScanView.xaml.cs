using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The File History backup scan, offered when mounting the backup fails; its DataContext is a
	/// ScanViewModel.
	/// </summary>
	public sealed partial class BackupScanView : UserControl
	{
		public BackupScanView()
		{
			InitializeComponent();
		}
	}
}
