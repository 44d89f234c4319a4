/*
 * Holds three WPF view pieces that share no state with each other. ConnectorDialogBase runs a
 * dialog that creates or edits a data connector. It builds an editor control for the chosen
 * connector type and detaches an existing connector's mutable state before editing. It copies
 * name, note and documentation link between its boxes and the connector, and on OK it validates,
 * applies and hands the connector to a subclass save method. ColumnFormatComboBox shows and sets
 * one format across a list of table columns, records undo entries, and uses a static event so
 * other loaded instances re-read their columns. ScpUploadCommandEditor moves a command's local
 * file path and remote folder between the command and two path controls.
 */
namespace App.Views
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal abstract partial class ConnectorDialogBase : DialogWindowBase
    {
        
        /// <summary>
        /// True when the constructor received a null connector; it decides whether a fresh
        /// connector is created in InitializeEditorAsync and whether Save calls SaveNewConnector or
        /// SaveExistingConnector.
        /// </summary>
        private bool isNew;
        
        private Morph.CSContracts.DataConnectors.DataConnectorBase connector;
        
        private ConnectorChoice connectorChoice;
        
        private Morph.CSContracts.Project project;
        
        private ConnectorEditorControl editor;
        
        /// <summary>
        /// Optional extra check that Save runs only for existing connectors, before ValidateInput;
        /// a false result stops the save with nothing applied.
        /// </summary>
        private System.Func<bool> validator;
        
        /// <summary>
        /// Working copy of the connector's documentation link while the dialog is open; it is
        /// written back to the connector only in ApplyProperties.
        /// </summary>
        private Morph.CSContracts.Link documentationLink;
        
        /// <summary>
        /// Called from Save after ApplyProperties when the dialog was opened without a connector;
        /// an exception thrown here is caught by Save, logged and shown, and the dialog stays open.
        /// </summary>
        protected abstract void SaveNewConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector);
        
        protected abstract void SaveExistingConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector);
        
        /// <summary>
        /// The fields are set before InitializeComponent so that connectorChoice and isNew are in
        /// place when the initialization code reads them. The clipboard subscription goes onto the
        /// shared shell instance and is removed again in OnClosed.
        /// </summary>
        public ConnectorDialogBase(ConnectorChoice choice, Morph.CSContracts.DataConnectors.DataConnectorBase connector, Morph.CSContracts.Project project = null)
        {
            this.connectorChoice = choice;
            this.SetConnector(connector);
            this.project = project;
            this.isNew = (connector == null);
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            AppShell.GetInstance().ClipboardChanged += new EventHandler(this.Clipboard_Changed);
        }
        
        public Morph.CSContracts.DataConnectors.DataConnectorBase GetConnector() => this.connector;
        
        public void SetConnector(Morph.CSContracts.DataConnectors.DataConnectorBase connector)
        {
            this.connector = connector;
        }
        
        public System.Func<bool> GetValidator() => this.validator;
        
        public void SetValidator(System.Func<bool> validator)
        {
            this.validator = validator;
        }
        
        /// <summary>
        /// Runs base initialization first, then keeps the boxes read-only and the documentation
        /// button disabled until InitializeEditorAsync finishes. If that returns false, the dialog
        /// has already been closed and nothing else is touched. For a non-editable connector the
        /// edit button is hidden, and OK gets a new caption and acts as the cancel button.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Height;
            this.NameBox.IsReadOnly = true;
            this.NoteBox.IsReadOnly = true;
            this.DocumentationButton.IsEnabled = false;
            this.DisplayNameText.Text = this.Localize(StringLookup.Get(-1811273860));
            // The await lets the window continue while an existing connector detaches its state;
            // the lines below run only once the editor holds the connector.
            if (!await this.InitializeEditorAsync())
            {
                return;
            }
            this.DocumentationButton.IsEnabled = true;
            this.ShowProperties();
            this.NameBox.IsReadOnly = !this.GetConnector().IsEditable;
            this.NoteBox.IsReadOnly = !this.GetConnector().IsEditable;
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.GetConnector().IsEditable, this.EditButton);
            if (!this.GetConnector().IsEditable)
            {
                this.OkButton.Content = this.Localize(StringLookup.Get(-1811273886));
                this.OkButton.IsCancel = true;
            }
        }
        
        /// <summary>
        /// Cancels the editor on every close attempt, including the Close call made when detaching
        /// fails during initialization.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.editor.Cancel();
            base.OnClosing(e);
        }
        
        protected override void OnClosed(EventArgs e)
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in the constructor.
            AppShell.GetInstance().ClipboardChanged -= new EventHandler(this.Clipboard_Changed);
            base.OnClosed(e);
        }
        
        /// <summary>
        /// Height is frozen at the size measured on load, so together with SizeToContent.Height the
        /// resize grip can change only the width.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LocalizeControls<System.Windows.Controls.Button>(StringLookup.Get(-1811156731));
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            this.NameBox.Focus();
            this.MinHeight = this.ActualHeight;
            this.MaxHeight = this.ActualHeight;
        }
        
        /// <summary>
        /// Creates the editor from the choice's editor type and wires its events, keeping it hidden
        /// until it holds a connector. A new connector gets a fresh Guid and the dialog's project.
        /// An existing one has its mutable state detached; if that fails, an error is shown, the
        /// window closes and false is returned.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> InitializeEditorAsync()
        {
            this.editor = (ConnectorEditorControl)System.Activator.CreateInstance(this.connectorChoice.GetEditorType());
            this.editor.AddDisplayNameChanged((sender, args) => this.SetDisplayName(args.Value));
            this.editor.AddCanTestChanged(new EventHandler(this.Editor_CanTestChanged));
            this.editor.Visibility = System.Windows.Visibility.Hidden;
            Morph.CSContracts.Util.WpfUtil.AddToGrid(this.editor, this.LayoutGrid, 0, 3, 3, 1);
            this.editor.TabIndex = 3;
            if (this.isNew)
            {
                this.SetConnector(Morph.CSContracts.DataConnectors.DataConnectorBase.Create(this.connectorChoice.DataConnectorType, System.Guid.NewGuid()));
                this.GetConnector().Project = this.project;
            }
            if (!this.isNew)
            {
                try
                {
                    await this.GetConnector().DetachMutableStateAsync(System.Threading.CancellationToken.None);
                }
                catch (Exception ex)
                {
                    // Yields once so the error box and Close run as a continuation posted back to
                    // the dispatcher.
                    await Task.Yield();
                    ErrorReporter.ShowError(this.Localize(StringLookup.Get(-1811273896)) + StringLookup.Get(-1811185763) + ex.Message, this);
                    this.Close();
                    return false;
                }
            }
            // The editor receives the connector only after it has been created or detached, and
            // only a new connector goes through InitializeNew.
            this.editor.SetConnector(this.GetConnector());
            if (this.isNew)
            {
                this.editor.InitializeNew();
            }
            this.editor.Visibility = System.Windows.Visibility.Visible;
            this.UpdateTestVisibility();
            return true;
        }
        
        private void Clipboard_Changed(object sender, EventArgs e)
        {
            // The null check covers clipboard changes that arrive before InitializeEditorAsync has
            // created the editor.
            this.editor?.OnClipboardChanged();
        }
        
        private void Editor_CanTestChanged(object sender, EventArgs e)
        {
            this.UpdateTestVisibility();
        }
        
        /// <summary>
        /// Edits a clone so that cancelling the link dialog leaves the held link unchanged. Nothing
        /// happens when the connector had no link. A confirmed link reaches the connector only
        /// through ApplyProperties when OK saves.
        /// </summary>
        private void DocumentationButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.documentationLink == null)
            {
                return;
            }
            Morph.CSContracts.Link link = this.documentationLink.Clone();
            if (LinkDialogHelper.EditLink(link, this))
            {
                this.documentationLink = link;
            }
        }
        
        /// <summary>
        /// DialogResult is set only after a successful Save; a failed validation or save leaves the
        /// dialog open for correction.
        /// </summary>
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.Save())
            {
                return;
            }
            this.DialogResult = true;
        }
        
        private void TestPanel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.RunTest();
        }
        
        /// <summary>
        /// Name and note are trimmed on read, so surrounding spaces never reach the connector
        /// through ApplyProperties.
        /// </summary>
        private string GetName() => this.NameBox.Text.Trim();
        
        private void SetName(string name)
        {
            this.NameBox.Text = name;
        }
        
        private string GetNote() => this.NoteBox.Text.Trim();
        
        private void SetNote(string note)
        {
            this.NoteBox.Text = note;
        }
        
        private void SetDisplayName(string displayName)
        {
            this.DisplayNameText.Text = displayName;
        }
        
        private void ShowProperties()
        {
            this.SetName(this.GetConnector().Name);
            this.SetNote(this.GetConnector().Note);
            this.SetDisplayName(this.GetConnector().DisplayName);
            this.documentationLink = this.GetConnector().DocumentationLink;
            this.editor.ShowProperties();
        }
        
        private void UpdateTestVisibility()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.editor.CanTest, this.TestPanel);
        }
        
        /// <summary>
        /// Disables the whole window while the editor's test runs and enables it again after the
        /// await completes.
        /// </summary>
        private async void RunTest()
        {
            this.IsEnabled = false;
            await this.editor.Test();
            this.IsEnabled = true;
        }
        
        /// <summary>
        /// The required-name check runs first; the editor's own validation runs only if the name
        /// passes.
        /// </summary>
        public bool ValidateInput()
        {
            if (!this.NameBox.ValidateRequired(StringLookup.Get(-1811277474), false))
            {
                return false;
            }
            return this.editor.Validate();
        }
        
        /// <summary>
        /// The dialog's own fields are applied before the editor applies its type-specific settings
        /// to the same connector.
        /// </summary>
        private void ApplyProperties()
        {
            this.GetConnector().Name = this.GetName();
            this.GetConnector().Note = this.GetNote();
            this.GetConnector().DocumentationLink = this.documentationLink;
            this.editor.Apply();
        }
        
        /// <summary>
        /// A non-editable connector returns true without saving, so OK just closes. For an existing
        /// connector whose validator returns false, the method returns false before anything is
        /// applied. The wait cursor is cleared on both the success and the error path. An
        /// AggregateException is unwrapped to its first inner exception, so an aggregate that wraps
        /// an IOException logs and shows the IOException's message.
        /// </summary>
        private bool Save()
        {
            if (!this.GetConnector().IsEditable)
            {
                return true;
            }
            try
            {
                if (!this.isNew)
                {
                    bool hasValidator = this.GetValidator() != null;
                    if (hasValidator)
                    {
                        bool isInvalid = !this.GetValidator()();
                        if (isInvalid)
                        {
                            return false;
                        }
                    }
                }
                if (!this.ValidateInput())
                {
                    return false;
                }
                this.ApplyProperties();
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (this.isNew)
                {
                    this.SaveNewConnector(this.GetConnector());
                }
                else
                {
                    this.SaveExistingConnector(this.GetConnector());
                }
                System.Windows.Input.Mouse.OverrideCursor = null;
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                AggregateException aggregateException = ex as AggregateException;
                if (aggregateException != null)
                {
                    ex = aggregateException.InnerExceptions[0];
                }
                ErrorLogger.Log(ex, (this.isNew ? this.Localize(StringLookup.Get(-1811277547)) : this.Localize(StringLookup.Get(-1811275627))));
                ErrorReporter.ShowError((this.isNew ? this.Localize(StringLookup.Get(-1811275553)) : this.Localize(StringLookup.Get(-1811275591))) + StringLookup.Get(-1811185763) + ex.Message, this);
                return false;
            }
        }
    }
    
    /// <summary>
    /// Item positions in the list equal ColumnFormat values: SelectedIndex is cast to ColumnFormat
    /// when applying and back to int when showing.
    /// </summary>
    internal sealed class ColumnFormatComboBox : SelectorBase
    {
        
        private Morph.Controls.Workspace.WorkspaceTableControl table;
        
        /// <summary>
        /// Set while UpdateSelection changes SelectedIndex, so that showing the columns' format
        /// does not write it back or record an undo entry.
        /// </summary>
        private bool isUpdating;
        
        private System.Collections.Generic.List<Morph.Controls.Workspace.WorkspaceTableColumn> columns;
        
        /// <summary>
        /// Static, so one handler list is shared by every instance; it lets a change made in one
        /// combo box reach the others.
        /// </summary>
        private static EventHandler formatChanged;
        
        public ColumnFormatComboBox()
        {
            this.ItemsSource = FormatNames;
            AddFormatChanged(new EventHandler(this.OnFormatChanged));
            this.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloaded);
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        
        /// <summary>
        /// The order of these entries must follow the numeric ColumnFormat values, because the
        /// selected index and the format are cast into each other.
        /// </summary>
        public static string[] FormatNames = new string[]
        {
            StringLookup.Get(-1811194326),
            StringLookup.Get(-1811194278),
            StringLookup.Get(-1811194291),
            StringLookup.Get(-1811194303),
            StringLookup.Get(-1811194249),
            StringLookup.Get(-1811194266),
            StringLookup.Get(-1811193959),
            StringLookup.Get(-1811193969),
            StringLookup.Get(-1811193924),
            StringLookup.Get(-1811193939),
            StringLookup.Get(-1811193890),
            StringLookup.Get(-1811193912),
            StringLookup.Get(-1811193870),
            StringLookup.Get(-1811261762)
        };
        
        public Morph.Controls.Workspace.WorkspaceTableControl GetTable() => this.table;
        
        public void SetTable(Morph.Controls.Workspace.WorkspaceTableControl table)
        {
            this.table = table;
        }
        
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.isUpdating)
            {
                this.ApplySelectedFormat();
            }
            base.OnSelectionChanged(e);
        }
        
        private void UpdateSelection()
        {
            if (!this.HasColumns())
            {
                return;
            }
            this.isUpdating = true;
            // If the formats are 2, 2 and 2, the selection shows index 2; if they are 2 and 5, the
            // selection is cleared to -1 because the columns disagree.
            if (this.columns.All((Morph.Controls.Workspace.WorkspaceTableColumn e) => e.Format == this.columns[0].Format))
            {
                this.SelectedIndex = (int)this.columns[0].Format;
            }
            else
            {
                this.SelectedIndex = -1;
            }
            this.isUpdating = false;
        }
        
        /// <summary>
        /// An undo entry is recorded only when at least one column differs from the chosen format,
        /// and it then holds one change per column. Every column is then set, the table refreshes
        /// their meta columns, and the static event is raised with this instance as sender.
        /// OnFormatChanged ignores that sender.
        /// </summary>
        private void ApplySelectedFormat()
        {
            if (!this.HasColumns() || this.GetTable() == null)
            {
                return;
            }
            Morph.FSContracts.ColumnFormat format = (Morph.FSContracts.ColumnFormat)this.SelectedIndex;
            if (this.columns.Any((Morph.Controls.Workspace.WorkspaceTableColumn e) => e.Format != format))
            {
                ChangeRecorder changes = new ChangeRecorder();
                foreach (Morph.Controls.Workspace.WorkspaceTableColumn current in this.columns)
                {
                    changes.Add(new SeriesDescriptor(current, StringLookup.Get(-1811194066), current.Format, format));
                }
                HistoryHelper.Record(new UndoEntry(changes, null));
            }
            this.columns.ForEach(delegate(Morph.Controls.Workspace.WorkspaceTableColumn e)
            {
                e.Format = format;
            });
            this.GetTable().WorkArea.RefreshColumns(from e in this.columns
                                    select e.MetaColumn);
            RaiseFormatChanged(this, EventArgs.Empty);
        }
        
        public System.Collections.Generic.List<Morph.Controls.Workspace.WorkspaceTableColumn> GetColumns() => this.columns;
        
        public void SetColumns(System.Collections.Generic.List<Morph.Controls.Workspace.WorkspaceTableColumn> columns)
        {
            this.columns = columns;
            this.UpdateSelection();
        }
        
        private bool HasColumns() => !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.columns);
        
        private void OnFormatChanged(object sender, EventArgs e)
        {
            if (sender != this)
            {
                this.UpdateSelection();
            }
        }
        
        /// <summary>
        /// Adds the handler without a lock. It combines the current list with the handler and
        /// stores the result only if the field still holds the list that was read, retrying when
        /// another thread replaced it in between.
        /// </summary>
        public static void AddFormatChanged(EventHandler handler)
        {
            EventHandler eventHandler = ColumnFormatComboBox.formatChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)System.Delegate.Combine(eventHandler2, handler);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref ColumnFormatComboBox.formatChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
        
        /// <summary>
        /// Same compare-and-retry loop as AddFormatChanged, but removing the handler from the
        /// shared list.
        /// </summary>
        public static void RemoveFormatChanged(EventHandler handler)
        {
            EventHandler eventHandler = ColumnFormatComboBox.formatChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)System.Delegate.Remove(eventHandler2, handler);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref ColumnFormatComboBox.formatChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
        
        /// <summary>
        /// Invokes every subscribed instance synchronously on the caller's thread.
        /// </summary>
        public static void RaiseFormatChanged(object sender, EventArgs e)
        {
            ColumnFormatComboBox.formatChanged?.Invoke(sender, e);
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removing first keeps a single subscription when the constructor already added it.
            ColumnFormatComboBox.RemoveFormatChanged(new EventHandler(this.OnFormatChanged));
            ColumnFormatComboBox.AddFormatChanged(new EventHandler(this.OnFormatChanged));
            // Re-reads the columns on load, because format changes raised while the control was
            // unloaded did not reach it.
            this.UpdateSelection();
        }
        
        /// <summary>
        /// Keeps the static event from reaching this control while it is out of the visual tree;
        /// OnLoaded subscribes it again.
        /// </summary>
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ColumnFormatComboBox.RemoveFormatChanged(new EventHandler(this.OnFormatChanged));
        }
    }
    
    internal sealed partial class ScpUploadCommandEditor : CommandEditorBase
    {
        
        public ScpUploadCommandEditor()
        {
            this.InitializeComponent();
            // RemoteFolderControl exists only after InitializeComponent, so it is initialized
            // afterwards.
            this.RemoteFolderControl.Initialize();
        }
        
        public Morph.CSContracts.Commands.FileTransferCommandScpUpload GetCommand() => (Morph.CSContracts.Commands.FileTransferCommandScpUpload)this.GetEditedCommand();
        
        /// <summary>
        /// Passes the Clone results to the controls rather than the command's own path objects; the
        /// command itself changes only in Apply.
        /// </summary>
        public override void ShowProperties()
        {
            this.SetLocalPath(this.GetCommand().LocalFilePath.Clone());
            this.SetRemoteFolder(this.GetCommand().RemoteFolderPath.Clone());
        }
        
        /// <summary>
        /// Compares each control value with the command's current value using Equals and adds a
        /// change only for a field that differs, so an unchanged path adds nothing.
        /// </summary>
        public override void RecordChanges(ChangeRecorder changes)
        {
            if (!this.GetLocalPath().Equals(this.GetCommand().LocalFilePath))
            {
                changes.AddChange(this.GetCommand(), StringLookup.Get(-1811182903), this.GetCommand().LocalFilePath, this.GetLocalPath());
            }
            if (!this.GetRemoteFolder().Equals(this.GetCommand().RemoteFolderPath))
            {
                changes.AddChange(this.GetCommand(), StringLookup.Get(-1811183139), this.GetCommand().RemoteFolderPath, this.GetRemoteFolder());
            }
        }
        
        /// <summary>
        /// Writes both control values onto the command.
        /// </summary>
        public override void Apply()
        {
            this.GetCommand().LocalFilePath = this.GetLocalPath();
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolder();
        }
        
        /// <summary>
        /// The local path is checked first; if it fails, the remote folder is not checked and false
        /// is returned.
        /// </summary>
        public override bool Validate()
        {
            if (!this.LocalPathControl.Validate(StringLookup.Get(-1811178300)))
            {
                return false;
            }
            if (!this.RemoteFolderControl.Validate(StringLookup.Get(-1811183164)))
            {
                return false;
            }
            return true;
        }

        private Morph.CSContracts.TypifiedPath GetLocalPath() => this.LocalPathControl.TypifiedPath;
        
        private void SetLocalPath(Morph.CSContracts.TypifiedPath path)
        {
            // The path is shown together with the editor's column names from GetColumnNames.
            this.LocalPathControl.SetTypfiedPathWithColumnNames(path, this.GetColumnNames());
        }
        
        private Morph.CSContracts.TypifiedText GetRemoteFolder() => this.RemoteFolderControl.TypifiedText;
        
        private void SetRemoteFolder(Morph.CSContracts.TypifiedText text)
        {
            this.RemoteFolderControl.SetTypifiedText(text, this.GetColumnNames());
        }
    }
}
