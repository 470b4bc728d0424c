using System.Windows;
using ValbeRia.Models;

namespace App {
	/// <summary>
	/// Interaction logic for ItemListWindow.xaml
	/// </summary>
	public sealed partial class ItemListWindow : Window
	{
		/// <summary>
		/// Layout and content come from the XAML only.
		/// </summary>
		public ItemListWindow()
		{
			InitializeComponent();
		}
	}
}
