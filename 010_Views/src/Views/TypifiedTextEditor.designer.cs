namespace Views {
    using Morph.Wpf.Common.Utils;
    
    
    /// <summary>
    /// TypifiedTextEditor
    /// </summary>
    internal sealed class TypifiedTextEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private System.EventHandler changed;
        
        private System.EventHandler secondaryChanged;
        
        internal System.Windows.Controls.ItemsControl itemsList;
        
        internal DataConnectorButton addButton;
        
        private bool _contentLoaded;
        
        private Morph.CSContracts.MetaDataset _metaDataset;
        
        private bool _isExpanded;
        
        private int _maxItems;
        
        private string _placeholder = "Click to add a new field";
        
        /// <summary>
        /// TypifiedTextEditor Constructor
        /// </summary>
        public TypifiedTextEditor() {
            this.InitializeComponent();
            this.itemsList.ItemContainerGenerator.StatusChanged += this.ItemContainerGeneratorStatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.itemsList.Items).CollectionChanged += this.ItemsListCollectionChanged;
        }
        
        /// <summary>
        /// The metadataset associated with the list.
        /// </summary>
        public Morph.CSContracts.MetaDataset GetMetaDataset() {
            return _metaDataset;
        }
        
        /// <summary>
        /// The metadataset associated with the list.
        /// </summary>
        public void SetMetaDataset(Morph.CSContracts.MetaDataset value) {
            _metaDataset = value;
        }
        
        /// <summary>
        /// Shows the items expanded if true.
        /// </summary>
        public bool IsExpanded {
            get {
                return _isExpanded;
            }
            set {
                _isExpanded = value;
            }
        }
        
        /// <summary>
        /// Maximum number of items; zero or less means no limit.
        /// </summary>
        public int MaxItems {
            get {
                return _maxItems;
            }
            set {
                _maxItems = value;
            }
        }
        
        private void ItemContainerGeneratorStatusChanged(object sender, System.EventArgs e) {
            if ((this.itemsList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)) {
                foreach (Morph.CSContracts.TypifiedText item in this.itemsList.Items) {
                    ParameterEditor2 textBox = WpfUtil.FindItemControl<ParameterEditor2>(this.itemsList, item, "Entire.Visual.Tree", true);
                    if ((textBox != null)) {
                        textBox.SetMetaDataset(GetMetaDataset());
                        if (IsExpanded) {
                            textBox.Expand();
                        }
                        else {
                            textBox.Collapse();
                        }
                    }
                }
            }
        }
        
        private void ItemsListCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) 
                        || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove))) {
                this.SetEnabledState();
            }
        }
        
        private void AddButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            this.GetItems().Add(new Morph.CSContracts.TypifiedText(Morph.CSContracts.TypifiedTextType.TopN));
            this.OnChanged(System.EventArgs.Empty);
            this.OnSecondaryChanged(System.EventArgs.Empty);
        }
        
        private void RemoveButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            Morph.Controls.ImageButton button = ((Morph.Controls.ImageButton)(sender));
            this.GetItems().Remove(((Morph.CSContracts.TypifiedText)(button.Tag)));
            this.OnChanged(System.EventArgs.Empty);
            this.OnSecondaryChanged(System.EventArgs.Empty);
        }
        
        private void ListDescriptionHasBeenChanged(object sender, System.EventArgs e) {
            this.OnSecondaryChanged(System.EventArgs.Empty);
        }
        
        private void SetEnabledState() {
            if (((this.MaxItems > 0) 
                        && (this.GetItems().Count >= this.MaxItems))) {
                WpfUtil.EnableControls(false, this.addButton);
            }
            else {
                WpfUtil.EnableControls(true, this.addButton);
            }
        }
        
        /// <summary>
        /// Gets the collection of items in the list.
        /// </summary>
        public Morph.CSContracts.Actions.TypifiedTextCollection GetItems() {
            return ((Morph.CSContracts.Actions.TypifiedTextCollection)(this.itemsList.ItemsSource));
        }
        
        /// <summary>
        /// Sets the collection of items in the list.
        /// </summary>
        public void SetItems(Morph.CSContracts.Actions.TypifiedTextCollection value) {
            this.itemsList.ItemsSource = null;
            this.itemsList.ItemsSource = value;
            this.SetEnabledState();
        }

        /// <summary>
        /// Placeholder text.
        /// </summary>
        public string Placeholder {
            get {
                return _placeholder;
            }
            set {
                _placeholder = value;
            }
        }
        
        /// <summary>
        /// Text of the add button.
        /// </summary>
        public string ButtonText {
            get {
                return this.addButton.Text;
            }
            set {
                this.addButton.Text = value;
            }
        }
        
        /// <summary>
        /// Adds a handler that is notified after each change.
        /// </summary>
        public void AddSecondaryChangeHandler(System.EventHandler value) {
            System.EventHandler handler2;
            System.EventHandler handler = this.secondaryChanged;
            do {
                handler2 = handler;
                System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Combine(handler2, value)));
                handler = System.Threading.Interlocked.CompareExchange(ref this.secondaryChanged, handler3, handler2);
            }
            while ((handler != handler2));
        }
        
        /// <summary>
        /// Removes a handler added with AddSecondaryChangeHandler.
        /// </summary>
        public void RemoveSecondaryChangeHandler(System.EventHandler value) {
            System.EventHandler handler2;
            System.EventHandler handler = this.secondaryChanged;
            do {
                handler2 = handler;
                System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Remove(handler2, value)));
                handler = System.Threading.Interlocked.CompareExchange(ref this.secondaryChanged, handler3, handler2);
            }
            while ((handler != handler2));
        }
        
        /// <summary>
        /// Fires when the items have been added or removed.
        /// </summary>
        public event System.EventHandler Changed {
            add {
                System.EventHandler handler2;
                System.EventHandler handler = this.changed;
                do {
                    handler2 = handler;
                    System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Combine(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.changed, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                System.EventHandler handler2;
                System.EventHandler handler = this.changed;
                do {
                    handler2 = handler;
                    System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.changed, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        protected void OnSecondaryChanged(System.EventArgs e) {
            System.EventHandler handler = this.secondaryChanged;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        protected void OnChanged(System.EventArgs e) {
            System.EventHandler handler = this.changed;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/UI/TopNList.xaml", System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.itemsList = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 2:
            this.addButton = ((DataConnectorButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
