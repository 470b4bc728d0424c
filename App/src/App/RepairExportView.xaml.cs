using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The export of repaired files to a folder; its DataContext is a RepairViewModel.
	/// </summary>
	public sealed partial class RepairExportView : UserControl
	{
		public RepairExportView()
		{
			InitializeComponent();
		}
	}
}
