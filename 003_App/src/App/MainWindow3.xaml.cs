namespace App;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

public sealed partial class MainWindow3 : Window
{
	/// <summary>
	/// Builds the window from its XAML markup.
	/// </summary>
	public MainWindow3()
	{
		InitializeComponent();
	}
}
