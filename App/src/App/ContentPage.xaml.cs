using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// Interaction logic for ContentPage.xaml
	/// </summary>
	public sealed partial class ContentPage : Page
	{
		/// <summary>
		/// Layout and content come from the XAML only.
		/// </summary>
		public ContentPage()
		{
			InitializeComponent();
		}
	}
}
