/*
 * A WPF control for editing an Amazon S3 command's data connector and bucket. Load stores the
 * command, project and panel, and Reconnect must follow it: Reconnect fills the connector panel
 * and bucket field from the command and wires the change handlers. User edits are signalled
 * through SelectionChanged. ReportChanges records what differs from the command, CanApply
 * validates the inputs, and ApplyChanges writes the edited values back. The bucket drop-down is
 * filled on demand by listing buckets through the resolved connector, and BrowseFile opens an S3
 * file browser on the chosen bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.AmazonServices.Models;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for S3BucketPicker.xaml
    /// </summary>
    internal sealed partial class S3BucketPicker : UserControl, IDisposable
    {
        /// <summary>
        /// Set only by Load; most members cast it to AmazonCommandBase without a null check, so
        /// they need Load to have run first.
        /// </summary>
        private AmazonS3CommandBase command;
        private Morph.CSContracts.Project Project;
        private DataConnectorList_Screen DataConnectorList_Screen;
        private AmazonS3DataConnector DataConnector;

        /// <summary>
        /// Belongs to the bucket listing in progress; each new listing replaces it, and Dispose
        /// cancels it.
        /// </summary>
        private CancellationTokenSource Cancel_CancellationTokenSource;

        public event EventHandler SelectionChanged;

        public S3BucketPicker()
        {
            InitializeComponent();
            BucketText.DragDropOperationStarted();
            BucketText.AddDragDropAreas(SelectionMode.Pick);
            BucketText.AddDataDictionaryType(StringLookup.Get(-1811182839));
            // Registers EditableListTask as the source of the bucket field's pick list.
            BucketText.SetEditableListTask(EditableListTask);
        }
        public AmazonS3CommandBase GetCommand()
        {
            return command;
        }
        private void SetCommand(AmazonS3CommandBase value)
        {
            command = value;
        }
        public Morph.CSContracts.Project GetProject()
        {
            return Project;
        }
        private void SetProject(Morph.CSContracts.Project value)
        {
            Project = value;
        }
        public DataConnectorList_Screen GetProjectPanel()
        {
            return DataConnectorList_Screen;
        }
        private void SetProjectPanel(DataConnectorList_Screen value)
        {
            DataConnectorList_Screen = value;
        }
        public AmazonS3DataConnector GetDataConnector()
        {
            return DataConnector;
        }
        private void SetDataConnector(AmazonS3DataConnector value)
        {
            DataConnector = value;
        }
        public Morph.CSContracts.MetaDataset GetDataset()
        {
            // The null-conditional chain returns null when there is no command or action, so
            // callers may pass a null dataset to the bucket field.
            return ((AmazonCommandBase)GetCommand())?.Action?.FirstInput;
        }
        public void Load(AmazonS3CommandBase command, Morph.CSContracts.Project project, DataConnectorList_Screen dataConnectorList_Screen)
        {
            SetCommand(command);
            SetProject(project);
            SetProjectPanel(dataConnectorList_Screen);
        }

        public void Reconnect()
        {
            // Runs on the command's own definition before it is cloned below, so the clone carries
            // any defaults filled in here.
            SharedConnectorRegistry.SetDefaultValuesForCollectionSelectionsIfEmpty<AmazonS3DataConnector>(((AmazonCommandBase)GetCommand()).DataConnectorDefinition, false);
            // The handlers are detached while values are loaded, so populating the panel and field
            // raises no SelectionChanged. Removing them first also keeps repeated Reconnect calls
            // from subscribing twice.
            dataConnectorPanel.ConnectorAddedExternally -= DataConnectorPanel_ConnectorAddedExternally;
            BucketText.ValueChanged -= DataConnectionChanged;
            BucketText.ItemPicked -= DataConnectionChanged;
            // The panel gets a clone, so edits stay off the command until ApplyChanges.
            dataConnectorPanel.AddDefaultConnector(StringLookup.Get(-1811182789), GetProject(), ((AmazonCommandBase)GetCommand()).DataConnectorDefinition.Clone());
            BucketSetCurrentValue(GetCommand().Bucket.Clone());
            dataConnectorPanel.ConnectorAddedExternally += DataConnectorPanel_ConnectorAddedExternally;
            BucketText.ValueChanged += DataConnectionChanged;
            BucketText.ItemPicked += DataConnectionChanged;
            updateGlobalOptions();
            // Resolved after the panel holds its connector; EditableListTask and BrowseFile both
            // use the result.
            SetDataConnector(ResolveDataConnector());
        }

        /// <summary>
        /// Records a property only when the edited value is not Equal to the command's current one.
        /// With no command loaded, nothing is recorded.
        /// </summary>
        public void ReportChanges(ChangeRecorder e)
        {
            if (GetCommand() == null)
            {
                return;
            }

            if (!BindingAmazonS3DataConnector().Equals(((AmazonCommandBase)GetCommand()).DataConnectorDefinition))
            {
                e.AssignItemToProperty(GetCommand(), "DataConnectorDefinition", ((AmazonCommandBase)GetCommand()).DataConnectorDefinition, BindingAmazonS3DataConnector());
            }
            if (!BindingBucket().Equals(GetCommand().Bucket))
            {
                e.AssignItemToProperty(GetCommand(), "Bucket", GetCommand().Bucket, BindingBucket());
            }
        }
        /// <summary>
        /// Stops at the first failing check: connector grid first, then the required bucket.
        /// </summary>
        public bool CanApply()
        {
            if (!dataConnectorPanel.ValidateGrid(null))
            {
                return false;
            }

            if (!BucketText.ValidateRequired("Bucket", null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes both values unconditionally, whether or not they changed.
        /// </summary>
        public void ApplyChanges()
        {
            ((AmazonCommandBase)GetCommand()).DataConnectorDefinition = BindingAmazonS3DataConnector();
            GetCommand().Bucket = BindingBucket();
        }

        private void DataConnectorPanel_ConnectorAddedExternally(object sender, EventArgs e)
        {
            // Re-resolved so that later listings and browsing use the newly added connector before
            // listeners are notified.
            SetDataConnector(ResolveDataConnector());
            OnChanged(EventArgs.Empty);
        }

        private void textChanged(object sender, EventArgs e)
        {
            GetProjectPanel().trackChanges();
        }

        private void DataConnectionChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void updateGlobalOptions()
        {
            // The bucket label is hidden whenever its text is empty.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(BucketLabel.Text), BucketLabel);
            GetProjectPanel().trackChanges();
        }

        /// <summary>
        /// Returns the bucket names, or null when no connector is resolved, the listing is
        /// cancelled or it fails. A failure also shows a warning.
        /// </summary>
        private async Task<List<string>> EditableListTask()
        {
            if (GetDataConnector() != null)
            {
                try
                {
                    // Cancels any earlier listing still running, so a superseded request ends in
                    // the cancellation branch and returns null.
                    Cancel_CancellationTokenSource?.Cancel();
                    Cancel_CancellationTokenSource = new CancellationTokenSource();
                    Mouse.OverrideCursor = Cursors.Wait;
                    var buckets = await new AmazonCommandDriver(GetDataConnector()).ListBucketsAsync(Cancel_CancellationTokenSource.Token);
                    // Mouse.OverrideCursor applies to the whole application, so every exit path
                    // clears it.
                    Mouse.OverrideCursor = null;
                    return buckets.Select((e) => e.BucketName).ToList();
                }
                catch (OperationCanceledException) { Mouse.OverrideCursor = null; }
                catch (Exception x)
                {
                    Mouse.OverrideCursor = null;
                    // Only the message and inner exception carry over into the new exception used
                    // for the warning text.
                    x = new Exception("Error listing buckets! " + Morph.CSContracts.Util.StringUtil.AppendIfNotEndsWith(x.Message, ".", false), x.InnerException);
                    ErrorReporter.showWarning(x.Message, this);
                }
            }
            return null;
        }

        private string GetAmazonBucketText()
        {
            try
            {
                // Evaluates the bucket field against the action module's parameters and the input
                // dataset to get plain text. Any exception turns into a warning and a null result.
                return BindingBucket().GetTextValue(((ActionBase)((AmazonCommandBase)GetCommand()).Action).Module.Parameters, GetDataset());
            }
            catch (Exception x)
            {
                ErrorReporter.showWarning(StringLookup.Get(-1811182760) + x.Message, this);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the bucket text is empty or could not be evaluated, or when opening
        /// the browser fails. Otherwise it returns whatever the file dialog yields for the start
        /// path.
        /// </summary>
        public string BrowseFile(string path, bool isDirectory)
        {
            string bucket = GetAmazonBucketText();
            if (string.IsNullOrEmpty(bucket))
            {
                return null;
            }
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                using (var browser = new S3FileBrowser(GetDataConnector(), bucket, isDirectory, null))
                {
                    // The wait cursor is cleared before the modal dialog opens, so the dialog
                    // shows the normal cursor.
                    Mouse.OverrideCursor = null;
                    return FileDialogs2.getBrowsedFile(browser, path, null, null, null, false, isDirectory, false, String.Empty, Window.GetWindow(this));
                }
            }
            catch (Exception x)
            {
                Mouse.OverrideCursor = null;
                ErrorReporter.showWarning("Error occured while opening AmazonS3 browser! " + x.Message, this);
                return null;
            }
        }

        public void Dispose()
        {
            // Only cancels a pending bucket listing; no other resource is released here.
            Cancel_CancellationTokenSource?.Cancel();
        }

        private DataConnectorDefinition BindingAmazonS3DataConnector()
        {
            return dataConnectorPanel.GetSelectedConnector();
        }

        private Morph.CSContracts.TypifiedText BindingBucket()
        {
            return BucketText.TypifiedText;
        }

        private void BucketSetCurrentValue(Morph.CSContracts.TypifiedText value)
        {
            BucketText.SetValue(value, GetDataset());
        }

        public bool HasSelection()
        {
            // True only when the selected connector is not empty and the bucket field has a value.
            return !(BindingAmazonS3DataConnector().IsEmpty || !BindingBucket().HasValue);
        }

        protected void OnChanged(EventArgs e)
        {
            // The null-conditional skips the call when nothing is subscribed.
            SelectionChanged?.Invoke(this, e);
        }
    }
}
