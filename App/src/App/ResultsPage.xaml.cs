using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The scan results page: tree, file list, search, filters, progress and recovery, all bound
	/// in the XAML to the locator's Scan view model.
	/// </summary>
	public sealed partial class ResultsPage : Page
	{
		public ResultsPage()
		{
			InitializeComponent();
		}
	}
}
