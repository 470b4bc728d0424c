using System.Windows;

namespace App
{
	/// <summary>
	/// Shown while a partition is checked before it opens; its view is StartupWindow.xaml.
	/// </summary>
	public sealed partial class StartupWindow : Window
	{
		public StartupWindow()
		{
			InitializeComponent();
		}
	}
}
