using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// Unlocking a BitLocker partition; its DataContext is a BitLockerUnlockViewModel.
	/// </summary>
	public sealed partial class BitLockerUnlockView : UserControl
	{
		public BitLockerUnlockView()
		{
			InitializeComponent();
		}
	}
}
