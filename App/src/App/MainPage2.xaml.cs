/*
 * Builds the page's content from its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace App
{
    public sealed partial class MainPage2 : Page
    {
        public MainPage2()
        {
            InitializeComponent();
        }
    }
}
