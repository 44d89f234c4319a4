/*
 * A WPF panel for creating or editing a shared data connector. Picking a type from the descriptor
 * list creates a fresh connector and hosts an editor chosen by that type's descriptor: database
 * types get a DbDataConnectorEditor in EditorHost with the shared fields shown, while other types
 * get a DataConnectorEditor in EditorGrid with them hidden. After ShowConnectorEditor at most one
 * of the two editor fields is set, and validation, testing, saving and button state all branch on
 * which one. Saving writes the connector to the repository, refreshes the application's shared
 * connector collection and raises ConnectorChanged, while unexpected failures go out through
 * ErrorRaised.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Views {

    internal sealed partial class SharedConnectorEditor : UserControl {

        /// <summary>
        /// The connector being edited. It is replaced by a new instance whenever the selected type
        /// differs from its runtime type.
        /// </summary>
        private DataConnectorBase connector;

        /// <summary>
        /// Editor for non-database connector types. It is null whenever dbConnectorEditor is in
        /// use.
        /// </summary>
        private DataConnectorEditor connectorEditor;

        /// <summary>
        /// Editor for database connector types. It is hosted in EditorHost rather than EditorGrid.
        /// </summary>
        private DbDataConnectorEditor dbConnectorEditor;

        private List<ConnectorDescriptor> descriptors;

        public SharedConnectorEditor() {
            InitializeComponent();
        }

        public List<ConnectorDescriptor> GetDescriptors() {
            return descriptors;
        }

        public void SetDescriptors(List<ConnectorDescriptor> value) {
            descriptors = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // The type list is bound once on load, so descriptors must be set before the control
            // loads.
            ConnectorTypeBox.ItemsSource = GetDescriptors();
            UpdateButtons();
        }

        private void OnConnectorTypeChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (SelectedType == null) return;
                // Exact type equality is used, so re-selecting the current connector's type keeps
                // the existing instance and editor.
                if (connector == null || connector.GetType() != SelectedType) {
                    SetConnector(DataConnectorBase.Create(SelectedType.Name)); // change of data connector type, create an instance
                    ShowConnectorEditor();
                    UpdateButtons();
                }
            }
            catch (Exception exception) {
                RaiseError(exception, null);
            }
        }

        private void OnTestClick(object sender, RoutedEventArgs e) {
            try {
                // The whole panel is disabled so that no further input arrives while the test
                // runs; TestConnection enables it again when it finishes.
                IsEnabled = false;
                TestConnection();
            }
            catch (Exception exception) {
                IsEnabled = true;
                RaiseError(exception, null);
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e) {
            try {
                if (Save()) {
                    // ConnectorChanged fires only after a successful save and carries the saved
                    // connector instance.
                    OnConnectorChanged(new ObjectEventArgs(connector));
                }
            }
            catch (Exception exception) {
                RaiseError(exception, null);
            }
        }

        /// <summary>
        /// Any previous editor is detached first, so the grid or host never holds editors for two
        /// types at once.
        /// </summary>
        private void ShowConnectorEditor() {
            if (connectorEditor != null) {
                EditorGrid.Children.Remove(connectorEditor);
                connectorEditor = null;
            }
            if (dbConnectorEditor != null) {
                EditorHost.Content = null;
                dbConnectorEditor = null;
            }

            ConnectorDescriptor descriptor = ConnectorCatalog.GetDescriptor(SelectedType);
            // A descriptor that supplies a database editor type takes this branch; otherwise its
            // plain editor type is used below.
            if (descriptor.GetDbEditorType() != null) {
                dbConnectorEditor = (DbDataConnectorEditor)Activator.CreateInstance(descriptor.GetDbEditorType());
                dbConnectorEditor.Margin = new Thickness(0, 10, 0, 10);
                EditorHost.Content = dbConnectorEditor;
                WpfUtil.SetVisibility(true, new UIElement[] { SharedFieldsBorder });
                // Gives the editor a callback for listing databases, which is served by
                // GetDatabaseNamesAsync on this control.
                dbConnectorEditor.SetDatabaseNamesProvider(GetDatabaseNamesAsync);
                // The cast requires connectors of database-editor types to derive from
                // DbDataConnectorBase; if not, the exception reaches OnConnectorTypeChanged's
                // handler.
                dbConnectorEditor.SetConnector((DbDataConnectorBase)connector);
                dbConnectorEditor.ShowProperties();
                return;
            }

            connectorEditor = (DataConnectorEditor)Activator.CreateInstance(descriptor.GetEditorType());
            connectorEditor.Margin = new Thickness(0, 0, 0, 10);
            WpfUtil.SetVisibility(false, new UIElement[] { SharedFieldsBorder });
            WpfUtil.AddToGrid(connectorEditor, EditorGrid, 0, 4, 2, 1);
            connectorEditor.SetConnector(connector);
            connectorEditor.ShowProperties();
        }

        /// <summary>
        /// The editor's current values are applied to a separate probe connector, so listing
        /// databases leaves the edited connector untouched. The result is null when no database
        /// editor is shown.
        /// </summary>
        private async Task<List<string>> GetDatabaseNamesAsync() {
            if (dbConnectorEditor == null) return null;

            List<string> names = new List<string>();
            try {
                DbDataConnectorBase probe = DbDataConnectorBase.Create(SelectedType.Name);
                probe.Repository = AppServices.GetRepository();
                dbConnectorEditor.ApplyTo(probe);
                StatusIndicator.Show(StringTable.Lookup(1419682652), 500);
                // GetDatabaseNames runs on a pool thread, and the await resumes on the UI thread
                // so the indicator can be hidden there.
                names = await Task.Run(() => probe.GetDatabaseNames());
                StatusIndicator.Hide();
            }
            catch (Exception) {
                StatusIndicator.Hide();
                // The indicator is hidden before rethrowing, so the caller still sees the failure.
                throw;
            }
            return names;
        }

        private async void TestConnection() {
            try {
            // Passing true skips the name check, since a connection can be tested before it is
            // named.
            if (!ValidateInput(true)) return;

            if (dbConnectorEditor != null) {
                StatusIndicator.Show(StringTable.Lookup(1419682684), 500);
                DbDataConnectorBase probe = DbDataConnectorBase.Create(SelectedType.Name);
                probe.Repository = AppServices.GetRepository();
                dbConnectorEditor.ApplyTo(probe);
                // A null or empty result from Test counts as success. Any other text is appended
                // to the error message.
                string error = await Task.Run(() => probe.Test());
                StatusIndicator.Hide();
                if (string.IsNullOrEmpty(error)) {
                    MessageService.ShowInfo(StringTable.Lookup(1419682587), null);
                }
                else {
                    MessageService.ShowError(StringTable.Lookup(1419682618) + error, null);
                }
            }
            else if (connectorEditor != null) {
                // Non-database editors run their own test and report the result themselves.
                await connectorEditor.Test();
            }
            }
            catch (Exception exception) {
                // async void: errors do not reach OnTestClick's catch, so they are reported here.
                StatusIndicator.Hide();
                RaiseError(exception, null);
            }
            finally {
                // This also runs on the early return after failed validation, so the panel
                // disabled by OnTestClick is always re-enabled.
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true only when validation and the repository insert both succeed. Every failure
        /// path shows a message and returns false.
        /// </summary>
        private bool Save() {
            if (!ValidateInput(false)) return false;

            connector.Name = ConnectorName;
            connector.Note = ConnectorNote;
            if (dbConnectorEditor != null) {
                // The editor writes its fields into the connector it was given in
                // ShowConnectorEditor, which is this same instance.
                dbConnectorEditor.Apply();
            }
            else if (connectorEditor != null) {
                connectorEditor.Apply();
            }

            try {
                AppServices.GetRepository().Insert(connector, true);
                // The shared collection is reloaded from the repository after the insert, so the
                // application default includes the saved connector.
                AppServices.GetDefault().SharedDataConnectors = AppServices.GetRepository().GetDataConnectorCollection();
                ActivityLog.LogConnectorSaved(connector.Name, true);
                return true;
            }
            catch (Exception exception) {
                // A constraint violation is reported as a problem with the name, and focus moves
                // to the name box.
                if (DataConnectorRepository.IsConstraintViolationException(exception)) {
                    NameBox.Focus();
                    MessageService.ShowError(StringTable.Lookup(1419682778), null);
                }
                else {
                    MessageService.ShowError(exception.Message, null);
                }
                return false;
            }
        }

        /// <summary>
        /// Checks the name first, unless skipName is set, and then only the active editor.
        /// </summary>
        private bool ValidateInput(bool skipName) {
            if (!skipName && !ColumnNameValidator.ValidateNotEmpty(NameBox, StringTable.Lookup(1419682697), false, null)) {
                return false;
            }
            if (dbConnectorEditor != null) {
                if (!dbConnectorEditor.Validate(null)) return false;
            }
            else if (connectorEditor != null && !connectorEditor.Validate()) {
                return false;
            }
            return true;
        }

        private void UpdateButtons() {
            // Save and the apply group stay disabled until a type has been chosen and an editor
            // created.
            SaveButton.IsEnabled = dbConnectorEditor != null || connectorEditor != null;
            ApplyGroup.IsEnabled = SaveButton.IsEnabled;
        }

        private Type SelectedType {
            get { return (Type)ConnectorTypeBox.SelectedValue; }
            set { ConnectorTypeBox.SelectedValue = value; }
        }

        private string ConnectorName {
            get { return NameBox.Text.Trim(); }
            set { NameBox.Text = value; }
        }

        private string ConnectorNote {
            get { return NoteBox.Text.Trim(); }
            set { NoteBox.Text = value; }
        }

        public string GetHeader() {
            return Header.HeaderText;
        }

        public void SetHeader(string value) {
            Header.HeaderText = value;
            // A null or empty header hides the header element entirely.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(value), new UIElement[] { Header });
        }

        /// <summary>
        /// Write-only. True shows the Test button, centres the buttons and uses the other Save
        /// caption.
        /// </summary>
        public bool IsCreating {
            set {
                WpfUtil.SetVisibility(value, new UIElement[] { TestButton });
                SaveButton.Content = value ? StringTable.Lookup(1419682729) : StringTable.Lookup(1419682716);
                ButtonStack.HorizontalAlignment = value ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            }
        }

        public DataConnectorBase GetConnector() {
            return connector;
        }

        public void SetConnector(DataConnectorBase value) {
            connector = value;
            // EditorHost is visible only while a connector is set.
            WpfUtil.SetVisibility(connector != null, new UIElement[] { EditorHost });
        }

        public event ObjectEventHandler ConnectorChanged;

        public event ErrorEventHandler2 ErrorRaised;

        protected void OnConnectorChanged(ObjectEventArgs e) {
            ConnectorChanged?.Invoke(this, e);
        }

        protected void OnErrorRaised(ErrorEventArgs2 e) {
            ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// The exception and the optional message are wrapped into a single ErrorRaised
        /// notification.
        /// </summary>
        protected void RaiseError(Exception exception, string message) {
            OnErrorRaised(new ErrorEventArgs2(exception, message));
        }
    }
}
