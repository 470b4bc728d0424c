using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The disk-image choice (create or scan an image); its DataContext is a MirrorViewModel.
	/// </summary>
	public sealed partial class MirrorView : UserControl
	{
		public MirrorView()
		{
			InitializeComponent();
		}
	}
}
