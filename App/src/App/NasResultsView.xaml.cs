using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The NAS scan results: type tree, file list, check boxes, progress, stop and recover; its
	/// DataContext is a DiskExplorerViewModel.
	/// </summary>
	public sealed partial class NasResultsView : UserControl
	{
		public NasResultsView()
		{
			InitializeComponent();
		}
	}
}
