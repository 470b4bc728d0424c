using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using TS.MvvmLight.Common.Controls;

namespace App
{
public sealed class TrayIconPanel : UserControl, IComponentConnector
{
	internal TrayIconPanel RootView;

	internal NotifyIcon trayIcon;

	private bool contentLoaded;

	public TrayIconPanel()
	{
		InitializeComponent();
	}

	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (contentLoaded)
		{
			return;
		}
		contentLoaded = true;
		Uri resourceLocator = new Uri(StringTable.dpy(2051044065), UriKind.Relative);
		Application.LoadComponent(this, resourceLocator);
	}

	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, Object target)
	{
		switch (connectionId)
		{
		case 1:
			RootView = (TrayIconPanel)target;
			break;
		case 2:
			trayIcon = (NotifyIcon)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
}
