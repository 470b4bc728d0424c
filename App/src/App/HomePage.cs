/*
 * A WPF page whose constructor only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace App
{
	public sealed partial class HomePage : Page
	{
		public HomePage()
		{
			InitializeComponent();
		}
	}
}
