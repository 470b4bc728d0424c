using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace App
{
	public sealed class MainWindow2 : Window, IComponentConnector
	{
		internal MainWindow2 RootWindow;

		internal Grid LayoutGrid;

		internal ShadowBorder ShadowFrame;

		internal ToggleButton MenuToggle;

		internal Button CloseButton;

		internal ToggleButton PinToggle;

		internal ToggleButton SettingsToggle;

		internal Popup SettingsPopup;

		internal Button MinimizeButton;

		internal Button MaximizeButton;

		internal Button RestoreButton;

		internal Border TitleBorder;

		internal Button NavBackButton;

		internal Button NavForwardButton;

		internal Border NavBorder;

		internal Button ScanButton;

		internal Button RepairButton;

		internal Button CloudButton;

		internal Border CloudBorder;

		internal Button ToolButton;

		internal Border ToolBorder;

		internal Border StatusBorder;

		internal Border FooterBorder;

		internal Grid SidebarGrid;

		internal RadioButton HomeRadio;

		internal Frame MainFrame;

		internal Frame SideFrame;

		internal ContentControl ScanContent;

		internal ContentControl CloudContent;

		internal ContentControl RepairContent;

		internal ContentControl ToolContent;

		private bool _contentLoaded;

		public MainWindow2()
		{
			InitializeComponent();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri uri = new Uri(StringTable.Get(2051058488), UriKind.Relative);
			Application.LoadComponent(this, uri);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				RootWindow = (MainWindow2)target;
				break;
			case 2:
				LayoutGrid = (Grid)target;
				break;
			case 3:
				ShadowFrame = (ShadowBorder)target;
				break;
			case 4:
				MenuToggle = (ToggleButton)target;
				break;
			case 5:
				CloseButton = (Button)target;
				break;
			case 6:
				PinToggle = (ToggleButton)target;
				break;
			case 7:
				SettingsToggle = (ToggleButton)target;
				break;
			case 8:
				SettingsPopup = (Popup)target;
				break;
			case 9:
				MinimizeButton = (Button)target;
				break;
			case 10:
				MaximizeButton = (Button)target;
				break;
			case 11:
				RestoreButton = (Button)target;
				break;
			case 12:
				TitleBorder = (Border)target;
				break;
			case 13:
				NavBackButton = (Button)target;
				break;
			case 14:
				NavForwardButton = (Button)target;
				break;
			case 15:
				NavBorder = (Border)target;
				break;
			case 16:
				ScanButton = (Button)target;
				break;
			case 17:
				RepairButton = (Button)target;
				break;
			case 18:
				CloudButton = (Button)target;
				break;
			case 19:
				CloudBorder = (Border)target;
				break;
			case 20:
				ToolButton = (Button)target;
				break;
			case 21:
				ToolBorder = (Border)target;
				break;
			case 22:
				StatusBorder = (Border)target;
				break;
			case 23:
				FooterBorder = (Border)target;
				break;
			case 24:
				SidebarGrid = (Grid)target;
				break;
			case 25:
				HomeRadio = (RadioButton)target;
				break;
			case 26:
				MainFrame = (Frame)target;
				break;
			case 27:
				SideFrame = (Frame)target;
				break;
			case 28:
				ScanContent = (ContentControl)target;
				break;
			case 29:
				CloudContent = (ContentControl)target;
				break;
			case 30:
				RepairContent = (ContentControl)target;
				break;
			case 31:
				ToolContent = (ContentControl)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
