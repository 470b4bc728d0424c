using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The NAS page: devices found, the connection form and the volumes to scan; its DataContext
	/// is a NasViewModel.
	/// </summary>
	public sealed partial class NasView : UserControl
	{
		public NasView()
		{
			InitializeComponent();
		}
	}
}
