using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// Rescue media for a PC that won't start; its DataContext is a BurnPageViewModel (the locator's CrashedPC).
	/// </summary>
	public sealed partial class CrashedPCView : UserControl
	{
		public CrashedPCView()
		{
			InitializeComponent();
		}
	}
}
