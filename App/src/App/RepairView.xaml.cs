using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The file repair page; its DataContext is a RepairViewModel2 (the locator's RepairFile).
	/// </summary>
	public sealed partial class RepairView : UserControl
	{
		public RepairView()
		{
			InitializeComponent();
		}
	}
}
