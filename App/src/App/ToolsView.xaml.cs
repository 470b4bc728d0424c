using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The companion tools list; its DataContext is a ToolsViewModel (the locator's ToolBox).
	/// </summary>
	public sealed partial class ToolsView : UserControl
	{
		public ToolsView()
		{
			InitializeComponent();
		}
	}
}
