using System.Windows.Controls;
using System;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shell;

namespace App.Views {
    internal sealed class ExternalConnectorControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

        private Morph.CSContracts.Project project;

        private Morph.CSContracts.DataConnectors.DataConnectorDefinition definition;

        private string ownerName;

        private System.EventHandler definitionChanged;

        private System.EventHandler noteVisibilityChanged;

        private ConnectorFailedHandler connectorFailed;

        private System.EventHandler connectorReset;

        internal System.Windows.Controls.ColumnDefinition labelColumn;

        internal ErrorPanel errorBox;

        internal System.Windows.Controls.TextBlock sourceLabel;

        internal Morph.DataConnectors.DataConnectorComboBox connectorComboBox;

        internal Morph.Parameters.ParameterComboBox parameterComboBox;

        internal ConnectorSourceSelector sourceSelector;

        internal ConnectorNotePanel notePanel;

        private bool contentLoaded;

        private bool showNotes = true;

        private bool showErrors = true;

        public ExternalConnectorControl() {
            InitializeComponent();
        }

        public bool ShowNotes {
            get { return showNotes; }
            set { showNotes = ((bool)(value)); }
        }

        public void LoadDefinition(string owner, Morph.CSContracts.Project currentProject, Morph.CSContracts.DataConnectors.DataConnectorDefinition currentDefinition) {
            if (((currentProject == null) || (currentDefinition == null))) {
                throw new System.Exception(StringResources.GetString(1620436139));
            }
            ownerName = owner;
            project = currentProject;
            definition = currentDefinition;
            parameterComboBox.Changed -= new System.Windows.Controls.SelectionChangedEventHandler(OnParameterChanged);
            if ((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Parameter)) {
                parameterComboBox.Initialize(definition.Name);
            }
            else {
                parameterComboBox.Initialize(null);
            }
            parameterComboBox.Changed += new System.Windows.Controls.SelectionChangedEventHandler(OnParameterChanged);
            connectorComboBox.Changed -= new System.Windows.Controls.SelectionChangedEventHandler(OnConnectorChanged);
            if ((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Shared)) {
                connectorComboBox.Initialize(ownerName, project, definition.Name, definition.IsShared, false);
            }
            else {
                connectorComboBox.Initialize(ownerName, project, null, false, false);
            }
            connectorComboBox.Changed += new System.Windows.Controls.SelectionChangedEventHandler(OnConnectorChanged);
            sourceSelector.Changed -= new System.EventHandler(OnSourceSelectorChanged);
            if ((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Shared)) {
                sourceSelector.SelectedSourceIndex = 0;
            }
            else {
                if ((definition.IsShared == true)) {
                    sourceSelector.SelectedSourceIndex = 1;
                }
                else {
                    sourceSelector.SelectedSourceIndex = 2;
                }
            }
            sourceSelector.Changed += new System.EventHandler(OnSourceSelectorChanged);
            UpdateVisibility();
            UpdateNote();
            if ((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Shared)) {
                parameterComboBox.NewParameterValue = definition.Name;
            }
        }

        private void UpdateVisibility() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Shared), connectorComboBox);
            Morph.CSContracts.Util.WpfUtil.SetVisibility((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Parameter), parameterComboBox);
        }

        private void UpdateNote() {
            if ((ShowNotes == false)) {
                return ;
            }
            bool currentVisibility = notePanel.IsVisible;
            if ((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Parameter)) {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, notePanel);
            }
            else {
                notePanel.Note = string.Empty;
                notePanel.SetDocumentationLink(null);
                try {
                    Morph.CSContracts.DataConnectors.DataConnectorCollection globalDataConnectors = ConnectorRegistry.GetGlobalConnectors();
                    Morph.CSContracts.DataConnectors.DataConnectorBase connector = definition.GetDataConnector(globalDataConnectors, project.DataConnectors, project.SelectedModule.Parameters);
                    if ((connector != null)) {
                        notePanel.Note = connector.Note;
                        notePanel.SetDocumentationLink(connector.DocumentationLink);
                    }
                }
                catch (Exception) {
                }
                Morph.CSContracts.Util.WpfUtil.SetVisibility((!string.IsNullOrEmpty(notePanel.Note) || !string.IsNullOrEmpty(notePanel.GetDocumentationLink())), notePanel);
            }
            if ((currentVisibility != notePanel.IsVisible)) {
                OnNoteVisibilityChanged();
            }
        }

        private void ShowError(Exception error) {
            errorBox.ShowError(error, null);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(errorBox.Text), errorBox);
        }

        public bool ValidateConnectorName(string connectorName) {
            if ((string.IsNullOrEmpty(connectorName) == true)) {
                connectorName = StringResources.GetString(1620431831);
            }
            if ((definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Shared)) {
                return connectorComboBox.ValidateName(connectorName, null);
            }
            else {
                return parameterComboBox.ValidateName(connectorName, null);
            }
        }

        public void RefreshConnectorList() {
            if (((definition != null) 
                        && (definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Parameter))) {
                parameterComboBox.RefreshItems();
            }
            else {
                connectorComboBox.RefreshItems();
            }
        }

        public void ApplyChanges(bool launch, bool refreshShared) {
            if (((definition != null) 
                        && (definition.Type == Morph.CSContracts.DataConnectorDefinitionType.Shared))) {
                if ((launch == true)) {
                    ConnectorLauncher.Launch(definition.Name, definition.IsShared);
                }
                if ((refreshShared && definition.IsShared)) {
                    AppContext2.Current().RefreshSharedConnector(definition.Name);
                }
            }
        }

        private void UpdateFromConnectorSelection() {
            if ((connectorComboBox.GetSelectedItem() != null)) {
                definition.Name = connectorComboBox.GetSelectedItem().Name;
                definition.IsShared = connectorComboBox.GetSelectedItem().IsShared;
            }
            else {
                definition.Name = string.Empty;
                definition.IsShared = false;
            }
            parameterComboBox.NewParameterValue = definition.Name;
        }

        private void OnSourceSelectorChanged(object sender, System.EventArgs args) {
            if ((definition != null)) {
                if ((sourceSelector.SelectedSourceIndex == 0)) {
                    definition.Type = Morph.CSContracts.DataConnectorDefinitionType.Shared;
                    UpdateFromConnectorSelection();
                }
                else {
                    definition.Type = Morph.CSContracts.DataConnectorDefinitionType.Parameter;
                    definition.Name = parameterComboBox.SelectedValue;
                    definition.IsShared = sourceSelector.SelectedSourceIndex == 1;
                }
                UpdateVisibility();
                UpdateNote();
                OnDefinitionChanged();
            }
        }

        private void OnConnectorChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            UpdateFromConnectorSelection();
            UpdateNote();
            OnDefinitionChanged(System.EventArgs.Empty);
        }

        private void HandleConnectorFailed(object sender, ConnectorFailedEventArgs args) {
            if ((ShowErrors == true)) {
                ShowError(args.GetError());
            }
            OnNoteVisibilityChanged();
            OnConnectorFailedRaised(args);
        }

        private void HandleConnectorReset(object sender, System.EventArgs args) {
            ShowError(null);
            OnNoteVisibilityChanged();
            OnConnectorResetRaised(args);
        }

        private void OnParameterChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            definition.Name = parameterComboBox.SelectedValue;
            OnDefinitionChanged();
        }

        public Morph.DataConnectors.DataConnectorComboBoxItem GetSelectedConnector() {
            return connectorComboBox.GetSelectedItem();
        }

        public void SetSelectedConnector(Morph.DataConnectors.DataConnectorComboBoxItem item) {
            connectorComboBox.SetSelectedItem(item);
        }

        public T GetDataConnector<T>() where T : Morph.CSContracts.DataConnectors.DataConnectorBase {
            if ((definition != null)) {
                Morph.CSContracts.DataConnectors.DataConnectorCollection globalDataConnectors = ConnectorRegistry.GetGlobalConnectors();
                return definition.GetDataConnector<T>(globalDataConnectors, project.DataConnectors, project.SelectedModule.Parameters);
            }
            return default(T);
        }

        public Morph.CSContracts.DataConnectors.DataConnectorBase GetDataConnector() {
            if ((definition != null)) {
                Morph.CSContracts.DataConnectors.DataConnectorCollection globalDataConnectors = ConnectorRegistry.GetGlobalConnectors();
                return definition.GetDataConnector(ownerName, globalDataConnectors, project.DataConnectors, project.SelectedModule.Parameters);
            }
            return null;
        }

        public Morph.CSContracts.DataConnectors.DataConnectorDefinition GetDefinition() {
            return definition;
        }

        public bool HasConnectorName() {
            return ((definition != null) 
                        && ((definition.Name == null) || (definition.Name == string.Empty)) == false);
        }

        public bool IsLabelVisible {
            get { return ((bool)(sourceLabel.Visibility == System.Windows.Visibility.Visible)); }
            set { Morph.CSContracts.Util.WpfUtil.SetVisibility(value, sourceLabel); }
        }

        public System.Windows.GridLength LabelWidth {
            get { return labelColumn.Width; }
            set { labelColumn.Width = value; }
        }

        public bool ShowErrors {
            get { return ((bool)(showErrors)); }
            set { showErrors = ((bool)(value)); }
        }

        public System.Func<Morph.CSContracts.DataConnectors.DataConnectorBase, bool> GetMatchCallback() {
            return connectorComboBox.ExternalIsMatchCallback;
        }

        public void SetMatchCallback(System.Func<Morph.CSContracts.DataConnectors.DataConnectorBase, bool> callback) {
            connectorComboBox.ExternalIsMatchCallback = callback;
        }

        public event System.EventHandler DefinitionChanged {
            add {
                EventHandler handler2;
                EventHandler eventHandler = this.definitionChanged;
                do {
                    handler2 = eventHandler;
                    EventHandler handler3 = ((EventHandler)(System.Delegate.Combine(handler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.definitionChanged, handler3, handler2);
                }
                while ((eventHandler != handler2));
            }
            remove {
                EventHandler handler2;
                EventHandler eventHandler = this.definitionChanged;
                do {
                    handler2 = eventHandler;
                    EventHandler handler3 = ((EventHandler)(System.Delegate.Remove(handler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.definitionChanged, handler3, handler2);
                }
                while ((eventHandler != handler2));
            }
        }

        public event System.EventHandler NoteVisibilityChanged {
            add {
                EventHandler handler2;
                EventHandler eventHandler = this.noteVisibilityChanged;
                do {
                    handler2 = eventHandler;
                    EventHandler handler3 = ((EventHandler)(System.Delegate.Combine(handler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.noteVisibilityChanged, handler3, handler2);
                }
                while ((eventHandler != handler2));
            }
            remove {
                EventHandler handler2;
                EventHandler eventHandler = this.noteVisibilityChanged;
                do {
                    handler2 = eventHandler;
                    EventHandler handler3 = ((EventHandler)(System.Delegate.Remove(handler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.noteVisibilityChanged, handler3, handler2);
                }
                while ((eventHandler != handler2));
            }
        }

        public event ConnectorFailedHandler ConnectorFailed {
            add {
                ConnectorFailedHandler handler2;
                ConnectorFailedHandler handler = this.connectorFailed;
                do {
                    handler2 = handler;
                    ConnectorFailedHandler handler3 = ((ConnectorFailedHandler)(System.Delegate.Combine(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.connectorFailed, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                ConnectorFailedHandler handler2;
                ConnectorFailedHandler handler = this.connectorFailed;
                do {
                    handler2 = handler;
                    ConnectorFailedHandler handler3 = ((ConnectorFailedHandler)(System.Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.connectorFailed, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }

        public event System.EventHandler ConnectorReset {
            add {
                EventHandler handler2;
                EventHandler eventHandler = this.connectorReset;
                do {
                    handler2 = eventHandler;
                    EventHandler handler3 = ((EventHandler)(System.Delegate.Combine(handler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.connectorReset, handler3, handler2);
                }
                while ((eventHandler != handler2));
            }
            remove {
                EventHandler handler2;
                EventHandler eventHandler = this.connectorReset;
                do {
                    handler2 = eventHandler;
                    EventHandler handler3 = ((EventHandler)(System.Delegate.Remove(handler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.connectorReset, handler3, handler2);
                }
                while ((eventHandler != handler2));
            }
        }

        protected void OnDefinitionChanged(System.EventArgs args) {
            definitionChanged?.Invoke(this, args);
        }

        protected void OnDefinitionChanged() {
            OnDefinitionChanged(System.EventArgs.Empty);
        }

        protected void OnNoteVisibilityChanged(System.EventArgs args) {
            noteVisibilityChanged?.Invoke(this, args);
        }

        protected void OnNoteVisibilityChanged() {
            OnNoteVisibilityChanged(System.EventArgs.Empty);
        }

        protected void OnConnectorFailedRaised(ConnectorFailedEventArgs args) {
            connectorFailed?.Invoke(this, args);
        }

        protected void OnConnectorResetRaised(System.EventArgs args) {
            connectorReset?.Invoke(this, args);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return ;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringResources.GetString(1620436036), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.labelColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 2:
            this.errorBox = ((ErrorPanel)(target));
            return;
            case 3:
            this.sourceLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.connectorComboBox = ((Morph.DataConnectors.DataConnectorComboBox)(target));
            return;
            case 5:
            this.parameterComboBox = ((Morph.Parameters.ParameterComboBox)(target));
            return;
            case 6:
            this.sourceSelector = ((ConnectorSourceSelector)(target));
            return;
            case 7:
            this.notePanel = ((ConnectorNotePanel)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
