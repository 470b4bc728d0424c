using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The progress of exporting or importing a scan history; its DataContext is an
	/// ImportViewModel.
	/// </summary>
	public sealed partial class ImportView : UserControl
	{
		public ImportView()
		{
			InitializeComponent();
		}
	}
}
