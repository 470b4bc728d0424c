using System.CodeDom.Compiler;
using ValbeRia.Models;
using TS.Media;

namespace App
{
  public sealed partial class MediaPlayerControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// All behaviour is wired up through the handlers named in the XAML.
    /// </summary>
    public MediaPlayerControl()
    {
      InitializeComponent();
    }
  }
}
