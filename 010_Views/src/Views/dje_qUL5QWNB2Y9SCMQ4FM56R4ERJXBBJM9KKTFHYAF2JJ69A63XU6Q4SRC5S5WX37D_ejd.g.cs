#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// HistogramView
    /// </summary>
    internal sealed partial class HistogramView : System.Windows.Controls.UserControl, IFilterHost, System.Windows.Markup.IComponentConnector {
        
        #pragma warning disable 649
        internal TextBlockView loadingOverlay;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal ParameterHeader noticePanel;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal RadioButtonListControl modeSelector;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock minLabel;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBox minTextBox;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock maxLabel;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBox maxTextBox;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal IconTextItem rangeInputPanel;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal HistogramRangeSlider rangeSlider;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal System.Windows.Controls.TextBlock binCountLabel;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        private bool _contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;V3.9.5.3;component/UI/dje_qUL5QWNB2Y9SCMQ4FM56R4ERJXBBJM9KK" +
                    "TFHYAF2JJ69A63XU6Q4SRC5S5WX37D_ejd.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\UI\dje_qUL5QWNB2Y9SCMQ4FM56R4ERJXBBJM9KKTFHYAF2JJ69A63XU6Q4SRC5S5WX37D_ejd.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.loadingOverlay = ((TextBlockView)(target));
            return;
            case 2:
            this.noticePanel = ((ParameterHeader)(target));
            return;
            case 3:
            this.modeSelector = ((RadioButtonListControl)(target));
            return;
            case 4:
            this.minLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.minTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 135 "..\..\..\UI\dje_qUL5QWNB2Y9SCMQ4FM56R4ERJXBBJM9KKTFHYAF2JJ69A63XU6Q4SRC5S5WX37D_ejd.xaml"
            this.minTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.clTbLeft_KeyDown);
            
            #line default
            #line hidden
            
            #line 136 "..\..\..\UI\dje_qUL5QWNB2Y9SCMQ4FM56R4ERJXBBJM9KKTFHYAF2JJ69A63XU6Q4SRC5S5WX37D_ejd.xaml"
            this.minTextBox.LostFocus += new System.Windows.RoutedEventHandler(this.clTbLeft_LostFocus);
            
            #line default
            #line hidden
            return;
            case 6:
            this.maxLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.maxTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 150 "..\..\..\UI\dje_qUL5QWNB2Y9SCMQ4FM56R4ERJXBBJM9KKTFHYAF2JJ69A63XU6Q4SRC5S5WX37D_ejd.xaml"
            this.maxTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.clTbRight_KeyDown);
            
            #line default
            #line hidden
            
            #line 151 "..\..\..\UI\dje_qUL5QWNB2Y9SCMQ4FM56R4ERJXBBJM9KKTFHYAF2JJ69A63XU6Q4SRC5S5WX37D_ejd.xaml"
            this.maxTextBox.LostFocus += new System.Windows.RoutedEventHandler(this.clTbRight_LostFocus);
            
            #line default
            #line hidden
            return;
            case 8:
            this.rangeInputPanel = ((IconTextItem)(target));
            return;
            case 9:
            this.rangeSlider = ((HistogramRangeSlider)(target));
            return;
            case 10:
            this.binCountLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}

#pragma warning restore 1591
