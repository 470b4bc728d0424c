using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The preview of files to repair or repaired; its DataContext is a FileRepairViewModel.
	/// </summary>
	public sealed partial class RepairPreviewView : UserControl
	{
		public RepairPreviewView()
		{
			InitializeComponent();
		}
	}
}
