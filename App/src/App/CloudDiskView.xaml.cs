using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The cloud page: the cloud drives, the iCloud sign-in, the kinds of data to scan and the
	/// earlier scans; its DataContext is a CloudDiskViewModel.
	/// </summary>
	public sealed partial class CloudDiskView : UserControl
	{
		public CloudDiskView()
		{
			InitializeComponent();
		}
	}
}
