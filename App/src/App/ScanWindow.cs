/*
 * Window that only loads its markup-defined content when constructed.
 */
using System.Windows;

namespace App
{
  public sealed partial class ScanWindow : Window
  {
    public ScanWindow()
    {
      InitializeComponent();
    }
  }
}
