using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The iCloud two-step code; its DataContext is a VerificationViewModel.
	/// </summary>
	public sealed partial class VerificationView : UserControl
	{
		public VerificationView()
		{
			InitializeComponent();
		}
	}
}
