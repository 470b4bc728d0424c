/*
 * Code-behind for a page that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
namespace App
{
    public sealed partial class ContentPage2 : Page
    {
        public ContentPage2()
        {
            InitializeComponent();
        }
    }
}
