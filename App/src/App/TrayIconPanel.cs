using System.Windows.Controls;

namespace App
{
public sealed partial class TrayIconPanel : UserControl
{
	public TrayIconPanel()
	{
		InitializeComponent();
	}

	/// <summary>
	/// A state message from TaskbarProgress: 0 (at exit) takes the icon out of the notification
	/// area, any other refreshes its text.
	/// </summary>
	internal void ApplyState(TrayStateMessage message)
	{
		if (message.Ret == 0)
		{
			trayIcon.Dispose();
			return;
		}
		trayIcon.Text = TaskbarProgress.GetTitle();
	}
}

/// <summary>
/// A state message for the tray panel.
/// </summary>
internal sealed class TrayStateMessage
{
	public int Ret { get; set; }
}

/// <summary>
/// The tray panel's state codes.
/// </summary>
internal sealed class ComponentInfo
{
	public static ComponentInfo Instance { get; } = new ComponentInfo();

	/// <summary>
	/// Refresh the text again (language or theme changed).
	/// </summary>
	public int Try_again { get; } = 1;
}
}
