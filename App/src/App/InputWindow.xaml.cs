/*
 * Code-behind for the input window; the constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using ValbeRia.Controls;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// InputWindow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class InputWindow : Window
    {
        public InputWindow()
        {
            InitializeComponent();
        }
    }
}
