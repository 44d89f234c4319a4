#pragma warning disable CS1591
#pragma warning disable CS0219
#pragma warning disable CS1701

namespace App.Views {
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using Morph.CSContracts;
    using Morph.FSContracts;
    using Morph.CSContracts.DataConnectors;
    
    
    /// <summary>
    /// PowerBiConnectorPanel
    /// </summary>
    internal sealed class PowerBiSourceView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private Func<System.Threading.CancellationTokenSource> cancellationFactory;
        
        private Morph.CSContracts.MetaDataset metaDataset;
        
        private bool isUpdating;
        
        private Morph.CSContracts.DataConnectors.PowerBiDataConnector powerBiConnector;
        
        private System.EventHandler valueChangedHandler;
        
        internal System.Windows.Controls.ColumnDefinition mainColumn;
        
        internal TypifiedCallExpressionControl textEditor;
        
        private bool contentLoaded;
        
        public PowerBiSourceView() {
            InitializeComponent();
            textEditor.ResetHandlers();
            textEditor.SetExpressionKind(ExpressionKind.Pick);
            textEditor.SetTitle(StringLookup.Get(1634109493));
            textEditor.SetFetchPickColumnNames(new System.Func<Task<List<string>>>(LoadNamesAsync));
        }
        
        public Func<System.Threading.CancellationTokenSource> GetCancellationFactory() {
            return cancellationFactory;
        }
        
        public void SetCancellationFactory(Func<System.Threading.CancellationTokenSource> value) {
            cancellationFactory = value;
        }
        
        public MetaDataset GetMetaDataset() {
            return metaDataset;
        }
        
        public void SetMetaDataset(MetaDataset value) {
            metaDataset = value;
        }
        
        public bool ValidateText() {
            return textEditor.Validate(StringLookup.Get(1634109549), null);
        }
        
        public void UpdateAuthorization() {
            textEditor.SetIsAuthorized(IsAuthorized());
        }
        
        public string ReadText() {
            try {
                string TableColText = textEditor.TypifiedText.GetTextValue(AppServices.GetEngine().Parameters, GetMetaDataset());
                
                if (string.IsNullOrEmpty(TableColText)) {
                    Dialogs.FriendlyErrorBox(StringLookup.Get(1634109533), this);
                    return null;
                }
                
                return TableColText;
            }
            catch (System.Exception e) {
                Dialogs.FriendlyErrorBox((StringLookup.Get(1634109620) + e.Message), this);
                return null;
            }
        }
        
        private void OnTextEditorChanged(object sender, System.EventArgs e) {
            if ((this.isUpdating == false)) {
                this.UpdateAuthorization();
                this.OnValueChanged(System.EventArgs.Empty);
            }
        }
        
        public async Task<List<string>> LoadNamesAsync() {
            return await DataConnectorConfigurationUtil.GetPowerBiTableColumns(this.powerBiConnector, this.GetCancellationFactory(), this);
        }

        public bool HasTypifiedText() {
            return (this.GetTypifiedText() == null) == false && this.GetTypifiedText().HasValue;
        }
        
        public TypifiedText GetTypifiedText() {
            return textEditor.TypifiedText;
        }
        
        public void SetTypifiedText(TypifiedText value) {
            isUpdating = true;
            textEditor.Bind(value, GetMetaDataset());
            isUpdating = false;
            UpdateAuthorization();
        }
        
        public System.Windows.GridLength ColumnWidth {
            get {
                return this.mainColumn.Width;
            }
            set {
                this.mainColumn.Width = value;
            }
        }
        
        public Morph.CSContracts.DataConnectors.PowerBiDataConnector GetPowerBiConnector() {
            return powerBiConnector;
        }
        
        public void SetPowerBiConnector(Morph.CSContracts.DataConnectors.PowerBiDataConnector value) {
            powerBiConnector = value;
            UpdateAuthorization();
        }
        
        private bool IsAuthorized() {
            return (this.powerBiConnector == null) == false && this.powerBiConnector.WasAuthorized;
        }
        
        public event System.EventHandler ValueChanged {
            add {
                System.EventHandler handler2;
                System.EventHandler handler = this.valueChangedHandler;
                do {
                    handler2 = handler;
                    System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Combine(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.valueChangedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                System.EventHandler handler2;
                System.EventHandler handler = this.valueChangedHandler;
                do {
                    handler2 = handler;
                    System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.valueChangedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        protected void OnValueChanged(System.EventArgs e) {
            System.EventHandler handler = this.valueChangedHandler;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/views/analysisview/connectoreditor/powerbiconnectorpanel.xaml" +
                    "", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.mainColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 2:
            this.textEditor = ((TypifiedCallExpressionControl)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
