using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The sign-in of a cloud drive other than iCloud; its DataContext is a LoginViewModel.
	/// </summary>
	public sealed partial class CloudLoginView : UserControl
	{
		public CloudLoginView()
		{
			InitializeComponent();
		}
	}
}
