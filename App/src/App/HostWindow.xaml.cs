using System.CodeDom.Compiler;
using System.Windows;

namespace App
{
  /// <summary>
  /// HostWindow.xaml 的交互逻辑
  /// </summary>
  // ReSharper disable RedundantCheckBeforeAssignment
  public sealed partial class HostWindow
  {
    /// <summary>
    /// This window has no code of its own beyond loading its XAML.
    /// </summary>
    public HostWindow()
    {
      InitializeComponent();
    }
  }
}
