#pragma warning disable 1591

namespace App {
    
    
    /// <summary>
    /// PreviewPlayer3
    /// </summary>
    public sealed partial class PreviewPlayer3 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal MediaView player;
        
        internal System.Windows.Controls.Image coverImage;
        
        internal System.Windows.Controls.Primitives.ToggleButton playToggle;
        
        internal System.Windows.Controls.Primitives.ToggleButton controlToggle;
        
        private bool contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.Get(2051034650), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandlerDelegate(System.Type delegateType, string handlerName) {
            return System.Delegate.CreateDelegate(delegateType, this, handlerName);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((PreviewPlayer3)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloaded);
            return;
            case 2:
            this.player = ((MediaView)(target));
            return;
            case 3:
            this.coverImage = ((System.Windows.Controls.Image)(target));
            return;
            case 4:
            this.playToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.playToggle.Click += new System.Windows.RoutedEventHandler(this.OnPlayToggleClick);
            return;
            case 5:
            ((System.Windows.Controls.Border)(target)).PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSeekMouseDown);
            ((System.Windows.Controls.Border)(target)).PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(this.OnSeekMouseUp);
            return;
            case 6:
            ((System.Windows.Controls.Slider)(target)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.OnPositionChanged);
            return;
            case 7:
            this.controlToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
