using System.Windows;
using ValbeRia.Models;

namespace App {
	/// <summary>
	/// Interaction logic for ItemListWindow.xaml
	/// </summary>
	public sealed partial class ItemListWindow : Window
	{
		/// <summary>
		/// Layout and content come from the XAML; the list scrolls to the file the view model
		/// makes current.
		/// </summary>
		public ItemListWindow()
		{
			InitializeComponent();
			ItemList.SelectionChanged += (sender, e) =>
			{
				if (ItemList.SelectedItem != null)
				{
					ItemList.ScrollIntoView(ItemList.SelectedItem);
				}
			};
		}
	}
}
