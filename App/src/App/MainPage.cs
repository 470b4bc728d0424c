using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using TreeView = System.Windows.Controls.TreeView;

namespace App
{
	public sealed class MainPage : Page, IComponentConnector
	{
		internal MainPage rootPage;
		internal RadioButton modeRadio;
		internal TextBox searchBox;
		internal ItemsControl filterList;
		internal Border contentBorder;
		internal ItemsControl resultList;
		internal TabItem firstTab;
		internal TabItem secondTab;
		internal TreeView leftTree;
		internal TreeView rightTree;
		internal TextBlock statusText;
		private bool contentLoaded;
		public MainPage()
		{
			InitializeComponent();
		}
		[DebuggerNonUserCode]
        [GeneratedCode ("PresentationBuildTasks", "4.0.0.0")]
	    public void InitializeComponent ()
	    {
		    if (contentLoaded) {
			    return;
		    }
		    contentLoaded = true;
		    Uri resourceLocator = new Uri (StringTable.dpy (2051057821), UriKind.Relative);
		    Application.LoadComponent (this, resourceLocator);
	    }
	    [DebuggerNonUserCode]
	    [GeneratedCode ("PresentationBuildTasks", "4.0.0.0")]
	    internal Delegate CreateHandler (Type delegateType, string handler)
	    {
		    return Delegate.CreateDelegate (delegateType, this, handler);
	    }
	    [EditorBrowsable (EditorBrowsableState.Never)]
	    [DebuggerNonUserCode]
	    [GeneratedCode ("PresentationBuildTasks", "4.0.0.0")]
	    void IComponentConnector.Connect (int connectionId, object target)
	    {
		    switch (connectionId) {
		    default:
			    contentLoaded = true;
			    break;
		    case 9:
			    leftTree = (TreeView)target;
			    break;
		    case 10:
			    rightTree = (TreeView)target;
			    break;
		    case 11:
			    statusText = (TextBlock)target;
			    break;
		    case 2:
			    modeRadio = (RadioButton)target;
			    break;
		    case 3:
			    searchBox = (TextBox)target;
			    break;
		    case 4:
			    filterList = (ItemsControl)target;
			    break;
		    case 5:
			    contentBorder = (Border)target;
			    break;
		    case 6:
			    resultList = (ItemsControl)target;
			    break;
		    case 7:
			    firstTab = (TabItem)target;
			    break;
		    case 8:
			    secondTab = (TabItem)target;
			    break;
		    case 1:
			    rootPage = (MainPage)target;
			    break;
		    }
	    }
	}
}
