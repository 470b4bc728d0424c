namespace App;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

public sealed partial class MainWindow3 : Window
{
	/// <summary>
	/// Builds the window from its XAML markup. MessageTemplateSelector finds the bubble templates
	/// under its own keys, so they are listed under those keys too.
	/// </summary>
	public MainWindow3()
	{
		InitializeComponent();
		Resources[StringTable.dpy(2051076053)] = Resources["PredefinedTemplate"];
		Resources[StringTable.dpy(2051076012)] = Resources["CustomerTemplate"];
		Resources[StringTable.dpy(2051075973)] = Resources["AIHelperTemplate"];
	}
}
