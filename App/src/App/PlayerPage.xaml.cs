/*
 * Code-behind for the player page: the constructor only loads the page's XAML content through
 * InitializeComponent, with no further logic.
 */
using ValbeRia.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SytaRel.Helper;

namespace App
{
    /// <summary>
    /// Interaction logic for PlayerPage.xaml
    /// </summary>
    public sealed partial class PlayerPage : Page
    {
        public PlayerPage()
        {
            InitializeComponent();
        }
    }
}
