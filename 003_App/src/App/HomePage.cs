using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App
{
	public sealed class HomePage : Page, IComponentConnector
	{
		internal HomePage RootPage;

		internal Grid ContentGrid;

		internal StackPanel ButtonPanel;

		internal Grid FooterGrid;

		private bool _contentLoaded;

		public HomePage()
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
			Uri uri = new Uri(StringTable.Get(2051058669), UriKind.Relative);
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
				RootPage = (HomePage)target;
				break;
			case 2:
				ContentGrid = (Grid)target;
				break;
			case 3:
				ButtonPanel = (StackPanel)target;
				break;
			case 4:
				FooterGrid = (Grid)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
