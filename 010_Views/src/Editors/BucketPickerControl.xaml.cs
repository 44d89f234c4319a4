/*
 * A WPF control that edits which Amazon S3 data connector and bucket an Amazon S3 command uses.
 * Initialize must run before Reload, since Reload reads the command and project, and UpdateMessage
 * calls the host. Reload copies the command's values into the connector selector and bucket input,
 * then loads the connector. RecordChanges, Validate and Commit carry the edits back to the
 * command. The bucket input's Pick button gets its list from GetBucketNames, which queries the
 * loaded connector and cancels any listing still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.AmazonServices;

namespace Editors
{
    /// <summary>
    /// Interaction logic for BucketPickerControl.xaml
    /// </summary>
    internal sealed partial class BucketPickerControl : UserControl, IDisposable
    {
        private AmazonS3CommandBase Command;
        private Project Project;
        private ActionEditorControl Host;

        /// <summary>
        /// Set by Reload and whenever the connector selection changes. It is null when loading
        /// failed, and GetBucketNames then returns null without calling the service.
        /// </summary>
        private AmazonS3DataConnector _amazonS3DataConnector;

        /// <summary>
        /// Pass this token to allow ListBucketsAsync to be cancelled
        /// </summary>
        CancellationTokenSource _getBucketsCancellationTokenSource;

        /// <summary>
        /// Raised after a connector selection change or a bucket edit, but not during Reload,
        /// because its handlers are detached there.
        /// </summary>
        public event EventHandler ValueChanged;

        public BucketPickerControl()
        {
            InitializeComponent();

            // Replaces the input's default buttons with a single Pick button. Its items come from
            // GetBucketNames, which runs only when the list is requested.
            valueInput.RemoveButtons();
            valueInput.AddButton(PickMode.Pick);
            valueInput.SetRequiredMessage(StringTable.Get(1647257995));
            valueInput.SetGetItemsFunction(GetBucketNames);
        }

        public AmazonS3CommandBase GetCommand()
        {
            return Command;
        }

        private void SetCommand(AmazonS3CommandBase value)
        {
            Command = value;
        }

        public Project GetProject()
        {
            return Project;
        }

        private void SetProject(Project value)
        {
            Project = value;
        }

        public ActionEditorControl GetHost()
        {
            return Host;
        }

        private void SetHost(ActionEditorControl value)
        {
            Host = value;
        }

        public AmazonS3DataConnector GetDataConnector()
        {
            return _amazonS3DataConnector;
        }

        private void SetDataConnector(AmazonS3DataConnector value)
        {
            _amazonS3DataConnector = value;
        }

        [CanBeNull]
        public MetaDataset GetInputDataset()
        {
            // Null when there is no command or action. It serves as the dataset context when the
            // bucket text is shown or evaluated.
            return GetCommand()?.Action?.FirstInput;
        }

        public void Initialize(AmazonS3CommandBase command,
            Project project,
            ActionEditorControl host)
        {
            SetCommand(command);
            SetProject(project);
            SetHost(host);
        }

        /// <summary>
        /// Set UI controls to initial values
        /// </summary>
        public void Reload()
        {
            ConnectorCache.Resolve<AmazonS3DataConnector>(GetCommand().DataConnectorDefinition, false);

            // prevent change notifications while initializing
            connectorSelector.SelectionChanged -= OnConnectorSelectionChanged;
            valueInput.TextChanged -= OnValueInputChanged;
            valueInput.Changed -= OnValueInputChanged;

            // The selector and input get Clone() results rather than the command's own objects.
            // RecordChanges later compares them against the command's values with Equals.
            connectorSelector.Initialize(
                StringTable.Get(1647258009),
                GetProject(),
                GetCommand().DataConnectorDefinition.Clone());

            SetBucket(GetCommand().Bucket.Clone());

            // reenable changes
            connectorSelector.SelectionChanged += OnConnectorSelectionChanged;
            valueInput.TextChanged += OnValueInputChanged;
            valueInput.Changed += OnValueInputChanged;

            // Shows or hides the error label and asks the host to refresh its state.
            // LoadDataConnector calls this again in its finally block.
            UpdateMessage();

            // Runs after the handlers are reattached, but it raises no ValueChanged, so reloading
            // does not count as an edit.
            SetDataConnector(LoadDataConnector());
        }

        /// <summary>
        /// Record changes made in the UI against Command
        /// </summary>
        public void RecordChanges(ButtonState editContext)
        {
            // Without a command, nothing is recorded. Commit, in contrast, has no such guard.
            if (GetCommand() == null)
            {
                return;
            }

            // capture data connector
            if (!GetSelectedDefinition().Equals(GetCommand().DataConnectorDefinition))
            {
                // Records the old and new definition against the localized property name. The
                // command itself is not changed here.
                editContext.RecordPropertyChange(
                    GetCommand(),
                    StringTable.Get(1647297978),
                    GetCommand().DataConnectorDefinition,
                    GetSelectedDefinition());
            }

            // capture bucket
            if (!GetBucket().Equals(GetCommand().Bucket))
            {
                editContext.RecordPropertyChange(
                    GetCommand(),
                    StringTable.Get(1647258025),
                    GetCommand().Bucket,
                    GetBucket());
            }
        }

        public Boolean Validate()
        {
            // Checks stop at the first failure, so the bucket field is validated only once a
            // connector is chosen.
            if (!connectorSelector.ValidateRequired(null)) return false;
            if (!valueInput.Validate(StringTable.Get(1647258025), null)) return false;

            return true;
        }

        public void Commit()
        {
            GetCommand().DataConnectorDefinition = GetSelectedDefinition();
            GetCommand().Bucket = GetBucket();
        }

        [CanBeNull]
        private AmazonS3DataConnector LoadDataConnector()
        {
            try
            {
                // Resolving the selected connector may throw. The exception is then shown in
                // errorLabel and null is returned, while the finally block updates the label's
                // visibility on both paths.
                var connector = connectorSelector.GetDataConnector<AmazonS3DataConnector>();
                errorLabel.Text = string.Empty;
                return connector;
            }
            catch (Exception ex)
            {
                errorLabel.ShowError(ex, null);
            }
            finally
            {
                UpdateMessage();
            }

            return null;
        }

        void OnConnectorSelectionChanged(object sender, EventArgs e)
        {
            // The connector is reloaded so that later bucket listings and file browsing use the
            // newly selected connector.
            SetDataConnector(LoadDataConnector());
            OnValueChanged(EventArgs.Empty);
        }

        void OnValueInputChanged(object sender, EventArgs e)
        {
            OnValueChanged(EventArgs.Empty);
        }

        void UpdateMessage()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(errorLabel.Text), errorLabel);
            GetHost().UpdateState();
        }

        /// <summary>
        /// Returns null when no connector is loaded, when the request is cancelled, or when it
        /// fails. Otherwise it returns the bucket names in the order the driver lists them.
        /// </summary>
        async Task<List<string>> GetBucketNames()
        {
            if (GetDataConnector() == null)
            {
                return null;
            }

            string message = "Unable to load buckets: ";
            List<string> result;
            try
            {
                // cancel any pending request
                _getBucketsCancellationTokenSource?.Cancel(); 

                // create a new token for new request
                _getBucketsCancellationTokenSource = new CancellationTokenSource();

                // The wait cursor is cleared on the success path and in both catch blocks.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // This call is cancelled when a new request starts or the control is disposed
                var apiDriver = new AmazonCommandDriver(GetDataConnector());
                var list = await apiDriver.ListBucketsAsync(_getBucketsCancellationTokenSource.Token);

                System.Windows.Input.Mouse.OverrideCursor = null;

                result = list.Select(it => it.BucketName).ToList();
            }
            catch (OperationCanceledException)
            {
                // Cancellation by a newer request or by Dispose returns null quietly, without an
                // error box.
                System.Windows.Input.Mouse.OverrideCursor = null;
                result = null;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;

                // Prefixes the driver's message with the local text and keeps the original's inner
                // exception. Only the combined Message is shown to the user.
                ex = new Exception(message  + StringUtil.AppendIfNotEndsWith(ex.Message, ".", false), ex.InnerException);
                MessageBoxService.ShowError(ex.Message, this);

                result = null;
            }

            return result;
        }

        [CanBeNull]
        private string GetBucketTextValue()
        {
            try
            {
                // Evaluates the bucket field against the module parameters and input dataset. Any
                // failure is reported and yields null, which BrowseFile treats as no bucket.
                return GetBucket().GetTextValue(GetCommand().Action.Module.Parameters, GetInputDataset());
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowError("Unable to get bucket name from `Bucket` field. " + ex.Message, this);
                return null;
            }
        }

        [CanBeNull]
        public string BrowseFile(string path, bool isFile)
        {
            string bucketName = GetBucketTextValue();

            // Without a bucket name, no browser is created and null is returned.
            if (string.IsNullOrEmpty(bucketName))
            {
                return null;
            }

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // The browser is disposed once the dialog closes. The cursor is reset before the
                // dialog opens, so the wait cursor does not stay while the user browses.
                using (var driver = new BucketFileBrowser(GetDataConnector(), bucketName, isFile, null))
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    return FileBrowserDialog.ShowDialog(driver, path, null, null, null, false, isFile, false, string.Empty, Window.GetWindow(this));
                }
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                MessageBoxService.ShowError("Unable to list buckets or directories: " + ex.Message, this);
            }

            return null;
        }

        /// <summary>
        /// Cancels any pending calls to list buckets.
        /// </summary>
        public void Dispose()
        {
            // Cancelling the current token makes a pending GetBucketNames call end through its
            // cancellation path and return null.
            _getBucketsCancellationTokenSource?.Cancel(); 
        }

        private DataConnectorDefinition GetSelectedDefinition()
        {
            return connectorSelector.DataConnectorDefinition;
        }

        private TypifiedText GetBucket()
        {
            return valueInput.TypifiedText;
        }

        private void SetBucket(TypifiedText value)
        {
            valueInput.SetTypifiedText(value, GetInputDataset());
        }

        /// <summary>
        /// True when a connector definition is chosen and the bucket has a value. It does not check
        /// that the connector actually loaded.
        /// </summary>
        public bool HasValidSelection()
        {
            return !GetSelectedDefinition().IsEmpty
                   && GetBucket().HasValue;
        }

        protected void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }
    }
}
