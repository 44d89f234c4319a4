#pragma warning disable CS1591

#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// ParallelizationEditorControl
    /// </summary>
    internal sealed class ParallelizationEditorControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private System.EventHandler changedHandlers;
        
        
        #line 30 "..\..\..\BulkDataMoverEditorControl.xaml"
        internal System.Windows.Controls.Image StepImageOne;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\..\BulkDataMoverEditorControl.xaml"
        internal System.Windows.Controls.Image StepImageTwo;
        
        #line default
        #line hidden
        
        
        #line 63 "..\..\..\BulkDataMoverEditorControl.xaml"
        internal System.Windows.Controls.Image StepImageThree;
        
        #line default
        #line hidden
        
        
        #line 78 "..\..\..\BulkDataMoverEditorControl.xaml"
        internal TooltipSlider LevelSlider;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\..\BulkDataMoverEditorControl.xaml"
        internal System.Windows.Controls.TextBlock CaptionText;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public ParallelizationEditorControl() {
            this.InitializeComponent();
        }
        
        private void OnIsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            this.StepImageOne.Opacity = this.IsEnabled ? 1d : 0.3;
            this.StepImageTwo.Opacity = this.IsEnabled ? 1d : 0.3;
            this.StepImageThree.Opacity = this.IsEnabled ? 1d : 0.3;
            this.CaptionText.Opacity = this.IsEnabled ? 1d : 0.3;
        }
        
        private void dje_zATP7XYHCUTB7B7TGAMLUA_ejd(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            this.LevelSlider.SetThumbToolTip(Morph.CSContracts.Util.EnumUtil.GetEnumDescription(this.GetLevel()));
            this.OnChanged(e);
        }
        
        public FontSizeSetting GetLevel() {
            return (FontSizeSetting)(int)this.LevelSlider.Value;
        }
        
        public void SetLevel(FontSizeSetting level) {
            this.LevelSlider.Value = (int)level;
        }
        
        public void AddChangedHandler(System.EventHandler handler) {
            System.EventHandler original;
            System.EventHandler combined;
            do {
                original = this.changedHandlers;
                combined = (System.EventHandler)System.Delegate.Combine(original, handler);
            } while (System.Threading.Interlocked.CompareExchange(ref this.changedHandlers, combined, original) != original);
        }
        
        public void RemoveChangedHandler(System.EventHandler handler) {
            System.EventHandler original;
            System.EventHandler remaining;
            do {
                original = this.changedHandlers;
                remaining = (System.EventHandler)System.Delegate.Remove(original, handler);
            } while (System.Threading.Interlocked.CompareExchange(ref this.changedHandlers, remaining, original) != original);
        }
        
        protected void OnChanged(System.EventArgs e) {
            this.changedHandlers?.Invoke(this, e);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/parallelizationexpressioneditorcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\BulkDataMoverEditorControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((ParallelizationEditorControl)(target)).IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnIsEnabledChanged);
            break;
            case 2:
            this.StepImageOne = ((System.Windows.Controls.Image)(target));
            break;
            case 3:
            this.StepImageTwo = ((System.Windows.Controls.Image)(target));
            break;
            case 4:
            this.StepImageThree = ((System.Windows.Controls.Image)(target));
            break;
            case 5:
            this.LevelSlider = ((TooltipSlider)(target));
            break;
            case 6:
            this.CaptionText = ((System.Windows.Controls.TextBlock)(target));
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}

#pragma warning restore CS1591
