#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// EncodingEditor
    /// </summary>
    internal sealed partial class EncodingEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private Morph.CSContracts.Transformations.TextEncoding encoding;

        private System.EventHandler encodingChanged;

        
        #line 111 "..\..\..\..\Controls\Text\TextEncodingControl.xaml"
        internal Morph.Controls.EnumComboBox encodingBox;
        
        #line default
        #line hidden

        
        #line 251 "..\..\..\..\Controls\Text\TextEncodingControl.xaml"
        internal System.Windows.Controls.Button codePageButton;
        
        #line default
        #line hidden

        private bool _contentLoaded;

        public EncodingEditor() {
            this.InitializeComponent();
        }

        private void UpdateEditor() {
            if ((this.encoding == default(Morph.CSContracts.Transformations.TextEncoding))) {
                return;
            }
            this.encodingBox.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.encodingBox_SelectionChanged);
            this.encodingBox.Initialize<Morph.CSContracts.TextEncodingType>(this.encoding.EncodingType);
            this.encodingBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.encodingBox_SelectionChanged);
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.encoding.EncodingType == Morph.CSContracts.TextEncodingType.Specific), new System.Windows.UIElement[] {
                        this.codePageButton});
        }

        public void FocusEditor() {
            this.encodingBox.Focus();
        }

        private void encodingBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            this.encoding.EncodingType = this.GetEncodingType();
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.encoding.EncodingType == Morph.CSContracts.TextEncodingType.Specific), new System.Windows.UIElement[] {
                        this.codePageButton});
            this.RaiseEncodingChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Selected Type
        /// </summary>
        public Morph.CSContracts.TextEncodingType GetEncodingType() {
            return this.encodingBox.SelectedEnumValue<Morph.CSContracts.TextEncodingType>();
        }

        public void SetEncodingType(Morph.CSContracts.TextEncodingType encodingType) {
            this.encodingBox.SelectedValue = encodingType;
        }

        public Morph.CSContracts.Transformations.TextEncoding GetEncoding() {
            return this.encoding;
        }

        public void SetEncoding(Morph.CSContracts.Transformations.TextEncoding value) {
            this.encoding = value;
            this.UpdateEditor();
        }

        public double EditorWidth {
            get {
                return this.encodingBox.Width;
            }
            set {
                this.encodingBox.Width = value;
            }
        }

        public void AddEncodingChanged(System.EventHandler handler) {
            System.EventHandler current = this.encodingChanged;
            System.EventHandler previous;
            do {
                previous = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.encodingChanged, combined, previous);
            }
            while ((current != previous));
        }

        public void RemoveEncodingChanged(System.EventHandler handler) {
            System.EventHandler current = this.encodingChanged;
            System.EventHandler previous;
            do {
                previous = current;
                System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(previous, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.encodingChanged, remaining, previous);
            }
            while ((current != previous));
        }

        protected void RaiseEncodingChanged(System.EventArgs args) {
            System.EventHandler temp = this.encodingChanged;
            if ((temp != default(System.EventHandler))) {
                temp(this, args);
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.fsk(-891067368), System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Controls\Text\TextEncodingControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.encodingBox = ((Morph.Controls.EnumComboBox)(target));
                return;
            case 2:
                this.codePageButton = ((System.Windows.Controls.Button)(target));
                
                #line 127 "..\..\..\..\Controls\Text\TextEncodingControl.xaml"
                this.codePageButton.Click += new System.Windows.RoutedEventHandler(((System.Windows.RoutedEventHandler)((object sender, System.Windows.RoutedEventArgs args) => {
                    int? codePage = this.encoding.CodePage;
                    if (CodePageValidator.gzu(ref codePage)) {
                        this.encoding.CodePage = codePage;
                        this.RaiseEncodingChanged(System.EventArgs.Empty);
                    }
                })));
                
                #line default
                #line hidden
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
