using System.CodeDom.Compiler;
using System.Windows.Data;
using ValbeRia.Models;
using TS.Media;

namespace App
{
  public sealed partial class MediaPlayerControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// All behaviour is wired up through the handlers named in the XAML. PreviewFile and Source are
    /// registered under hidden names, which a XAML Binding can't reach: they are bound here to the
    /// preview's file and its repaired copy.
    /// </summary>
    public MediaPlayerControl()
    {
      InitializeComponent();
      SetBinding(PreviewFileProperty, new Binding());
      SetBinding(SourceProperty, new Binding(nameof(PreviewDiskFile.RepairPath)));
    }
  }
}
