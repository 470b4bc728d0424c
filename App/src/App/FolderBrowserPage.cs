using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Newtonsoft.Json;

using TS;
using TSCommon;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;

namespace App
{
  /// <summary>
  /// FolderBrowserPage.xaml 的交互逻辑
  /// </summary>
  public sealed partial class FolderBrowserPage : System.Windows.Controls.Page
    {
    /// <summary>
    /// Initializes a new instance of the <see cref="FolderBrowserPage"/> class.
    /// </summary>
    public FolderBrowserPage()
      {
        // Builds the named parts declared in the markup; nothing in this page may touch them
        // before this call.
        this.InitializeComponent();
    }
  }
}
