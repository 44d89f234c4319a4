/*
 * Runs a modal dialog for creating a data connector: the user picks a connector type from a combo
 * box, and the matching properties control is shown for it. Selecting a type creates a fresh
 * connector with a new Guid, and the Test, Save and link buttons are then enabled from whichever
 * control and connector are present. Test and the database-name lookup run against throwaway
 * connectors filled from the database control, so the edited connector changes only on Save. A
 * successful save returns the connector from EditConnector and raises a static changed event
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
namespace Editors
{
    internal sealed partial class ConnectorEditorWindow: Editors.DialogWindowBase {
        /// <summary>
        /// The entries offered in the type combo box; EditConnector sets these before the window
        /// loads, because FillClasses reads them in OnLoaded.
        /// </summary>
        private System.Collections.Generic.List<ConnectorEntry> connectors;
        /// <summary>
        /// The connector being edited; it stays null until a type is chosen, and it is replaced
        /// each time a different type is picked.
        /// </summary>
        private Morph.CSContracts.DataConnectors.DataConnectorBase connector;
        /// <summary>
        /// At most one of this and dbPropertiesControl is non-null after ShowPropertiesControl, and
        /// most methods branch on which one it is.
        /// </summary>
        private ConnectorPropertiesControl propertiesControl;
        private DbConnectorPropertiesControl dbPropertiesControl;
        /// <summary>
        /// Static, so a listener added through AddChangedListener hears saves from every window
        /// instance, not just one.
        /// </summary>
        private static System.EventHandler changed;
        public ConnectorEditorWindow() : 
                base() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        public System.Collections.Generic.List<ConnectorEntry> GetConnectors() {
            return this.connectors;
        }
        public void SetConnectors(System.Collections.Generic.List<ConnectorEntry> value) {
            this.connectors = value;
        }
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args) {
            // The combo box is filled before UpdateButtons runs, so that Save, Test and the link
            // button start out disabled while no type is selected.
            this.SetupControls<System.Windows.Controls.Button>(Editors.StringTable.Get(1647251031));
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            this.FillClasses();
            this.UpdateButtons();
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            // The window sizes its height to the content, which changes when a different
            // properties control is swapped in, while the resize grip lets the user still change
            // it by hand.
            this.SizeToContent = System.Windows.SizeToContent.Height;
        }
        private void OnClassSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            try {
                // A null selection (for example while the combo box is cleared) is ignored rather
                // than creating a connector.
                if (this.GetSelectedClass() == null) {
                    return;
                }
                // The link is cloned before SetConnector replaces the connector, so a
                // documentation link the user already set survives a change of connector type.
                Morph.CSContracts.Link link = this.connector?.DocumentationLink?.Clone();
                // Reselecting the type the current connector already has does nothing, so entered
                // properties are not discarded.
                if (this.connector == null || this.connector.GetType() != this.GetSelectedClass()) {
                    this.SetConnector(Morph.CSContracts.DataConnectors.DataConnectorBase.Create(this.GetSelectedClass().Name, System.Guid.NewGuid()));
                    if (link != null) {
                        this.GetConnector().DocumentationLink = link;
                    }
                    this.ShowPropertiesControl();
                    this.UpdateButtons();
                }
            }
            catch (System.Exception error) {
                this.ShowException(error);
            }
        }
        private void OnPropertiesChanged(object sender, System.EventArgs args) {
            this.UpdateTestVisibility();
        }
        private void OnLinkClick(object sender, System.Windows.RoutedEventArgs args) {
            // A clone is edited so that cancelling the link dialog leaves the connector's own link
            // untouched.
            Morph.CSContracts.Link link = this.connector.DocumentationLink.Clone();
            if (Editors.LinkEditorWindow.EditLink(link, this)) {
                {
                    this.connector.DocumentationLink = link;
                }
            }
        }
        private void OnTestClick(object sender, System.Windows.RoutedEventArgs args) {
            try {
                this.IsEnabled = false;
                // TestConnection is async void, so this call returns at its first await and
                // IsEnabled is set back before a background test has finished; its own errors are
                // caught inside TestConnection.
                this.TestConnection();
                this.IsEnabled = true;
            }
            catch (System.Exception error) {
                this.IsEnabled = true;
                this.ShowException(error);
            }
        }
        private void OnSaveClick(object sender, System.Windows.RoutedEventArgs args) {
            try {
                if (this.Save()) {
                    // Only a connector whose Class matches this particular string-table entry is
                    // also registered by name in the app settings, and only after Save succeeded.
                    if (this.GetConnector().Class == Editors.StringTable.Get(1647302731)) {
                        {
                            Editors.AppIcons.GetSettings().RegisterConnector(this.GetConnector().Name);
                        }
                    }
                    this.DialogResult = true;
                }
            }
            catch (System.Exception error) {
                this.ShowException(error);
            }
        }
        private void FillClasses() {
            // Enabled entries come first, sorted by DisplayName, then a separator, then the
            // disabled ones sorted the same way; for B(enabled), A(disabled), C(enabled) the list
            // is B, C, separator, A, and the separator is left out when none are enabled.
            System.Collections.Generic.IEnumerable<ConnectorEntry> enabled = System.Linq.Enumerable.Where(this.GetConnectors(), entry => entry.IsEnabled());
            if (System.Linq.Enumerable.Any(enabled)) {
                foreach (var entry in System.Linq.Enumerable.OrderBy(enabled, item => item.DisplayName)) {
                    this.classComboBox.Items.Add(entry);
                }
                this.classComboBox.Items.Add(new System.Windows.Controls.Separator());
            }
            foreach (var entry in System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(this.GetConnectors(), item => !item.IsEnabled()), item => item.DisplayName)) {
                this.classComboBox.Items.Add(entry);
            }
        }
        private void ShowPropertiesControl() {
            // The previous control is detached along with its changed handler, so that a discarded
            // control can no longer call OnPropertiesChanged.
            if (this.propertiesControl != null) {
                this.rootGrid.Children.Remove(this.propertiesControl);
                this.propertiesControl.RemoveChangedHandler(new System.EventHandler(this.OnPropertiesChanged));
                this.propertiesControl = null;
            }
            if (this.dbPropertiesControl != null) {
                this.contentHost.Content = null;
                this.dbPropertiesControl = null;
            }
            var entry = ConnectorFactory.GetEntry(this.GetSelectedClass());
            // Types with a database properties control get it hosted in contentHost inside the
            // visible properties border; other types get a general control placed directly in
            // rootGrid with the border hidden.
            if (entry.GetDbPropertiesControlType() != null) {
                {
                    this.dbPropertiesControl = ((DbConnectorPropertiesControl)(System.Activator.CreateInstance(entry.GetDbPropertiesControlType())));
                    this.dbPropertiesControl.Margin = new System.Windows.Thickness(0d, 10d, 0d, 10d);
                    this.contentHost.Content = this.dbPropertiesControl;
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.propertiesBorder);
                    // The database control asks this window for database names through this
                    // delegate instead of querying the edited connector itself.
                    this.dbPropertiesControl.SetDatabaseNamesLoader(new System.Func<System.Threading.Tasks.Task<System.Collections.Generic.List<string>>>(this.LoadDatabaseNamesAsync));
                    // The cast assumes that a type offering a database properties control creates
                    // a DbDataConnectorBase.
                    this.dbPropertiesControl.SetConnector((Morph.CSContracts.DataConnectors.DbDataConnectorBase)this.connector);
                    this.dbPropertiesControl.ShowProperties();
                    this.UpdateTestVisibility();
                }
            }
            else {
                {
                    this.propertiesControl = ((ConnectorPropertiesControl)(System.Activator.CreateInstance(entry.GetPropertiesControlType())));
                    this.propertiesControl.Margin = new System.Windows.Thickness(0d, 0d, 0d, 10d);
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.propertiesBorder);
                    Morph.CSContracts.Util.WpfUtil.AddToGrid(this.propertiesControl, this.rootGrid, 0, 4, 3, 1);
                    this.propertiesControl.SetConnector(this.connector);
                    this.propertiesControl.AddChangedHandler(new System.EventHandler(this.OnPropertiesChanged));
                    this.propertiesControl.ShowProperties();
                    this.UpdateTestVisibility();
                }
            }
        }
        private async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> LoadDatabaseNamesAsync() {
            // Returns null when the current type has no database control, so the loader is a no-op
            // after switching to a non-database type.
            if (this.dbPropertiesControl == null) {
                return null;
            }
            try {
                // A temporary connector of the selected type receives the control's current
                // values, so that listing databases never changes the connector being edited.
                var tempConnector = Morph.CSContracts.DataConnectors.DbDataConnectorBase.Create(this.GetSelectedClass().Name, System.Guid.NewGuid());
                this.dbPropertiesControl.ApplyTo(tempConnector);
                BusyIndicator.Show(this.Translate(Editors.StringTable.Get(1647230283)), null, null, 500);
                // GetDatabaseNames runs on a thread-pool thread to keep the UI responsive; the
                // busy indicator is hidden on both the success and the error path, and errors are
                // rethrown to the caller.
                var names = await System.Threading.Tasks.Task.Run(() => tempConnector.GetDatabaseNames());
                BusyIndicator.Hide();
                return names;
            }
            catch (System.Exception) {
                BusyIndicator.Hide();
                throw;
            }
        }
        /// <summary>
        /// async void: errors do not reach OnTestClick's catch, so they are handled here.
        /// </summary>
        private async void TestConnection() {
            try {
            // Passing true skips the name check, since a connection can be tested before the
            // connector is named.
            if (this.ValidateInput(true) == false) {
                return;
            }
            if (this.dbPropertiesControl != null) {
                BusyIndicator.Show(this.Translate(Editors.StringTable.Get(1647230315)), null, null, 500);
                // As with database names, the test uses a throwaway connector filled from the
                // control; an empty or null result from Test means success, and any other string
                // is shown inside the error message.
                var testConnector = Morph.CSContracts.DataConnectors.DbDataConnectorBase.Create(this.GetSelectedClass().Name, System.Guid.NewGuid());
                this.dbPropertiesControl.ApplyTo(testConnector);
                string error = await System.Threading.Tasks.Task.Run(() => testConnector.Test());
                BusyIndicator.Hide();
                if (string.IsNullOrEmpty(error)) {
                    Editors.MessageBoxService.ShowInfo(this.Translate(Editors.StringTable.Get(1647230322)), this);
                }
                else {
                    Editors.MessageBoxService.ShowError(string.Format(this.Translate(Editors.StringTable.Get(1647230353)), error), this);
                }
            }
            else if (this.propertiesControl != null) {
                // General properties controls run their own test.
                await this.propertiesControl.Test();
            }
            }
            catch (System.Exception error) {
                BusyIndicator.Hide();
                this.ShowException(error);
            }
        }
        private bool Save() {
            // Validation includes the name here, unlike the Test path.
            if ((this.ValidateInput(false) == false)) {
                return false;
            }
            // Name and note are stored trimmed, and the active control writes its values into the
            // connector before it is persisted.
            this.connector.Name = this.GetConnectorName();
            this.connector.Note = this.GetNote();
            if (this.dbPropertiesControl != null) {
                this.dbPropertiesControl.ApplyChanges();
            }
            else if (this.propertiesControl != null) {
                this.propertiesControl.Apply();
            }
            try {
                ConnectorRepository.Save(this.connector);
                Editors.ErrorLogger.LogConnectorSaved(this.connector.Name, true);
                // The registry is reloaded only after a successful save, so other code sees the
                // new connector.
                ConnectorRegistry.Reload();
                return true;
            }
            catch (System.Exception error) {
                // When the save fails with an AggregateException, only its first inner exception
                // is logged and shown, so the user sees the underlying message rather than the
                // wrapper.
                if (error is System.AggregateException aggregate) {
                    error = aggregate.InnerExceptions[0];
                }
                Editors.ErrorLogger.LogException(error, this.Translate(Editors.StringTable.Get(1647230390)));
                Editors.MessageBoxService.ShowError(string.Format(this.Translate(Editors.StringTable.Get(1647230429)), error.Message), this);
                return false;
            }
        }
        private bool ValidateInput(bool skipNameCheck) {
            if ((skipNameCheck == false)) {
                // Validation stops at the first failure: the name (unless skipped), then whichever
                // properties control is active.
                if ((this.nameBox.ValidateNotEmpty(this.Translate(Editors.StringTable.Get(1647230461)), false, null) == false)) {
                    return false;
                }
            }
            if (this.dbPropertiesControl != null) {
                if ((this.dbPropertiesControl.Validate(null) == false)) {
                    return false;
                }
            }
            else if (this.propertiesControl != null) {
                if ((this.propertiesControl.Validate() == false)) {
                    return false;
                }
            }
            return true;
        }
        private void UpdateButtons() {
            // Save and Test need a properties control to exist; the link button only needs a
            // connector, which OnClassSelectionChanged creates before showing the control.
            Morph.CSContracts.Util.WpfUtil.EnableControls(this.dbPropertiesControl != null || this.propertiesControl != null,
                this.saveButton,
                this.testButtonPanel);
            Morph.CSContracts.Util.WpfUtil.EnableControls(this.connector != null,
                this.linkButton);
        }
        private void UpdateTestVisibility() {
            // Only the general properties control decides whether Test is visible, using its
            // CanTest; for database types the button is shown again.
            if (this.propertiesControl != null) {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(this.propertiesControl.CanTest,
                    this.testButtonPanel);
            }
            else {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true,
                    this.testButtonPanel);
            }
        }
        private System.Type GetSelectedClass() {
            // SelectedValue is cast to Type, so the combo box's value for each entry is expected
            // to be the connector class; nothing is selected until the user picks an entry, giving
            // null.
            return (System.Type)this.classComboBox.SelectedValue;
        }
        private string GetConnectorName() {
            return this.nameBox.Text.Trim();
        }
        private string GetNote() {
            return this.noteBox.Text.Trim();
        }
        public string Message { get {
            return this.messageBlock.Text;
        }
        set {
            this.messageBlock.Text = value;
            // An empty or null message hides the block, so the window shows no blank message area.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!(string.IsNullOrEmpty(value)),
                this.messageBlock);
        }
        }
        public Morph.CSContracts.DataConnectors.DataConnectorBase GetConnector() {
            return this.connector;
        }
        public void SetConnector(Morph.CSContracts.DataConnectors.DataConnectorBase value) {
            this.connector = value;
            // The connector content area is hidden while no connector exists.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.connector != null,
                this.contentHost);
        }
        public static Morph.CSContracts.DataConnectors.DataConnectorBase EditConnector(System.Collections.Generic.List<ConnectorEntry> entries, string message, System.Windows.Window owner) {
            Editors.ConnectorEditorWindow created = new ConnectorEditorWindow();
            created.SetConnectors(entries);
            var window = created;
            if (owner != null) {
                window.Owner = owner;
            }
            if (!(string.IsNullOrEmpty(message))) {
                window.Message = message;
            }
            // A null result means the dialog was cancelled; listeners are notified only when Save
            // set DialogResult to true.
            if (window.ShowDialog() == true) {
                Editors.ConnectorEditorWindow.RaiseChanged(window, System.EventArgs.Empty);
                return window.GetConnector();
            }
            return null;
        }
        public static void AddChangedListener(System.EventHandler handler) {
            // Lock-free add: the delegate is combined with the value last read and swapped in only
            // if the field still holds that value; if another thread changed it in between, the
            // loop retries with the newer value.
            System.EventHandler previous;
            var current = Editors.ConnectorEditorWindow.changed;
            do
            {
                previous = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref Editors.ConnectorEditorWindow.changed, combined, previous);
            }
            while ((System.Object.ReferenceEquals(current, previous) == false));
        }
        public static void RemoveChangedListener(System.EventHandler handler) {
            System.EventHandler previous;
            var current = Editors.ConnectorEditorWindow.changed;
            do
            {
                previous = current;
                // Same compare-and-swap loop as AddChangedListener, using Delegate.Remove;
                // removing a handler that was never added leaves the delegate unchanged.
                System.EventHandler reduced = ((System.EventHandler)(System.Delegate.Remove(previous, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref Editors.ConnectorEditorWindow.changed, reduced, previous);
            }
            while ((System.Object.ReferenceEquals(current, previous) == false));
        }
        protected static void RaiseChanged(object sender, System.EventArgs args) {
            // The field is read once, so a listener removed during the call does not cause a null
            // invocation.
            Editors.ConnectorEditorWindow.changed?.Invoke(sender, args);
        }
    }
}
