using System.Windows.Controls;

namespace App
{
	/// <summary>
	/// The menu guide (enhanced video, crashed PC, file repair cards); its DataContext is a MenuGuideViewModel (the locator's MenuGuide).
	/// </summary>
	public sealed partial class MenuGuideView : UserControl
	{
		public MenuGuideView()
		{
			InitializeComponent();
		}
	}
}
