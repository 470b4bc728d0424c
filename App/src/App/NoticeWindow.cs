/*
 * Code-behind for a WPF window; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace App
{
	public sealed partial class NoticeWindow : Window
	{
		public NoticeWindow()
		{
			this.InitializeComponent();
		}
	}
}
