/*
 * Code-behind for a page whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using TS.Reg;
using TS.Language;
using TS.Shell;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using TS.Resources;

namespace App
{
    public sealed partial class LayoutPage : Page
    {
        public LayoutPage()
        {
            InitializeComponent();
        }

    }
}
