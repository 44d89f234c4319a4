/*
 * Hosts a WPF page that edits an Amazon S3 command's data connector and bucket. The caller binds a
 * command, project and view state, then calls Reconnect. Reconnect copies the command's values
 * into the Selector and Buckets controls, builds a connector and loads the bucket list
 * asynchronously. Control events rebuild the connector, reload buckets and raise ValueChanged. The
 * caller then uses IsValid, ReportChanges and ApplyChanges to check and write the edited values
 * back. One CancellationTokenSource is shared by every bucket load and by Dispose, so that a newer
 * load or disposal supersedes a running one.
 */
namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.AmazonServices;
    using Morph.DataDrivers.AmazonServices.Models;

    /// <summary>
    /// Interaction logic for AmazonS3DataConnectorPage.xaml
    /// </summary>
    internal sealed partial class AmazonS3DataConnectorPage : UserControl, IDisposable
    {
        private AmazonS3CommandBase _command;
        private Project _project;
        private CommandExecutionContext _viewState;
        private AmazonS3DataConnector _s3DataConnector;
        /// <summary>
        /// Replaced on each bucket load; the previous instance is cancelled first, so that only the
        /// latest ListBucketsAsync call keeps its token uncancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Occurs when the connection or the bucket was changed.
        /// </summary>
        public event EventHandler ValueChanged;

        public AmazonS3DataConnectorPage()
        {
            InitializeComponent();
            Buckets.SelectLiteralLabel();
        }

        /// <summary>
        /// Raises the <see cref="ValueChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void RaiseValueChanged(EventArgs e)
        {
            var handler = ValueChanged;
            if (handler != null) handler(this, e);
        }

        public AmazonS3CommandBase GetCommand()
        {
            return _command;
        }

        private void SetCommand(AmazonS3CommandBase value)
        {
            _command = value;
        }

        public Project GetProject()
        {
            return _project;
        }

        private void SetProject(Project value)
        {
            _project = value;
        }

        public CommandExecutionContext GetViewState()
        {
            return _viewState;
        }

        private void SetViewState(CommandExecutionContext value)
        {
            _viewState = value;
        }

        /// <summary>
        /// Gets the S3 data connector.
        /// </summary>
        public AmazonS3DataConnector GetDataConnector()
        {
            return _s3DataConnector;
        }

        private void SetDataConnector(AmazonS3DataConnector value)
        {
            _s3DataConnector = value;
        }

        /// <summary>
        /// Binds the control to the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void Bind(AmazonS3CommandBase command, Project project, CommandExecutionContext viewState)
        {
            // Only stores the values; Reconnect and UpdateDisplay read them later, so Bind must
            // run before Reconnect.
            SetCommand(command);
            SetProject(project);
            SetViewState(viewState);
        }

        /// <summary>
        /// Loads the connection and the bucket of the command and populates the buckets list.
        /// </summary>
        public async void Reconnect()
        {
            // Reconnect assumes the bound command is an AmazonCommandBase, because every access to
            // its DataConnectorDefinition casts to that type.
            ArgumentGuard.ars<AmazonS3DataConnector>(((AmazonCommandBase)GetCommand()).DataConnectorDefinition, false);

            // The change handlers are unhooked while the command's values are copied in, so that
            // loading them does not run Selector_Changed or Buckets_Changed or raise ValueChanged.
            // They are hooked again afterwards.
            Selector.dje_q9B3UZUVMR5BDFUB27VFVUSUT3SUJSMK937RLCQCMFMR7E8T89E9Q_ejd -= Selector_Changed;
            Buckets.dje_q4RG47UCLS5UCT8F9XVWVLM9V6Q_ejd -= Buckets_Changed;
            Buckets.Modified -= Buckets_Changed;
            // Clones are passed so that edits in the controls do not touch the command's own
            // definition and bucket until ApplyChanges runs.
            Selector.tvk(ResourceStrings.Lookup(1419661948), GetProject(), ((AmazonCommandBase)GetCommand()).DataConnectorDefinition.Clone());
            SetBucket(GetCommand().Bucket.Clone());
            Selector.dje_q9B3UZUVMR5BDFUB27VFVUSUT3SUJSMK937RLCQCMFMR7E8T89E9Q_ejd += Selector_Changed;
            Buckets.dje_q4RG47UCLS5UCT8F9XVWVLM9V6Q_ejd += Buckets_Changed;
            Buckets.Modified += Buckets_Changed;

            UpdateDisplay();

            //need to do this after we're configured
            SetDataConnector(GetS3DataConnector());
            await LoadBucketsAsync();
        }

        public void ReportChanges(PropertyChangeList changes)
        {
            // With no command bound there is nothing to compare, so no changes are recorded.
            if (GetCommand() == null) return;

            // Each of the two values is compared on its own, so changing only the bucket adds only
            // one entry.
            if (!GetDefinition().Equals(((AmazonCommandBase)GetCommand()).DataConnectorDefinition))
                changes.agk(GetCommand(), ResourceStrings.Lookup(1419661836), ((AmazonCommandBase)GetCommand()).DataConnectorDefinition, GetDefinition());

            if (!GetBucket().Equals(GetCommand().Bucket))
                changes.agk(GetCommand(), ResourceStrings.Lookup(1419661870), GetCommand().Bucket, GetBucket());
        }

        public bool IsValid()
        {
            // The bucket check runs only after the selector check passes, because the && style
            // early return stops at the first failure.
            if (!Selector.tvn(null))
                return false;

            if (!Buckets.Validate(ResourceStrings.Lookup(1419661870), null))
                return false;

            return true;
        }

        public void ApplyChanges()
        {
            ((AmazonCommandBase)GetCommand()).DataConnectorDefinition = GetDefinition();
            GetCommand().Bucket = GetBucket();
        }

        private AmazonS3DataConnector GetS3DataConnector()
        {
            // When building the connector fails, the error is shown on Status and null is
            // returned; LoadBucketsAsync then returns at once. UpdateDisplay runs in both cases so
            // the Status visibility matches the outcome.
            try
            {
                var s3DataConnector = Selector.tvv<AmazonS3DataConnector>();
                Status.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = String.Empty;
                return s3DataConnector;
            }
            catch (Exception ex)
            {
                Status.ShowError(ex, null);
                return null;
            }
            finally
            {
                UpdateDisplay();
            }
        }

        /// <summary>
        /// ValueChanged is raised only after the awaited load ends. LoadBucketsAsync catches its
        /// own exceptions, so this also happens after a failed or cancelled load.
        /// </summary>
        private async void Selector_Changed(object sender, EventArgs e)
        {
            SetDataConnector(GetS3DataConnector());
            await LoadBucketsAsync();
            RaiseValueChanged(EventArgs.Empty);
        }

        private void Connector_Error(object sender, ConnectorErrorEventArgs evt)
        {
            // The looked-up prefix is joined to the error value from the event, and Status is
            // shown through UpdateDisplay.
            Status.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = ResourceStrings.Lookup(1419661881) + evt.Value;
            UpdateDisplay();
        }

        private void Connector_Updated(object sender, EventArgs e)
        {
            GetViewState().lbx();
        }

        private void Buckets_Changed(object sender, EventArgs e)
        {
            UpdateDisplay();
            RaiseValueChanged(EventArgs.Empty);
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadBucketsAsync();
        }

        private void UpdateDisplay()
        {
            // Status is visible only while its value is non-empty. The spinner is visible only
            // while the bucket is a literal value.
            WpfUtil.SetVisibility(!String.IsNullOrEmpty(Status.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd), Status);
            WpfUtil.SetVisibility(GetBucket().Type == TypifiedTextType.Value, Spinner);
            GetViewState().lbx();
        }

        /// <summary>
        /// Calls the Amazon S3 service to populate the Buckets list
        /// </summary>
        private async Task LoadBucketsAsync()
        {
            // A null connector means the selector's value could not be turned into one, so no
            // service call is made.
            if (GetDataConnector() == null) return;

            try
            {
                // Cancel any existing callbacks
                _cancellationTokenSource?.Cancel();

                // Create a new cancellation token source so that can cancel all the tasks
                _cancellationTokenSource = new CancellationTokenSource();

                Spinner.ghu();
                Status.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = String.Empty;

                // Clear the buckets list
                if (GetBucket().HasValue && GetBucket().Type == TypifiedTextType.Value)
                {
                    Buckets.SetChoices(new List<String> { GetBucket().Value });
                }
                else
                {
                    Buckets.SetChoices(new List<String>());
                }

                var amazonCommandDriver = new AmazonCommandDriver(GetDataConnector());
                // Every earlier load was cancelled above, so if an older call throws
                // OperationCanceledException it ends quietly in the catch below and leaves the
                // list to the newest load.
                List<Bucket> data = await amazonCommandDriver.ListBucketsAsync(_cancellationTokenSource.Token);

                // Update the buckets list in the UI thread
                Buckets.SetChoices(data.Select(e => e.BucketName));
                Spinner.ghv();
            }
            catch (OperationCanceledException)
            {
                // catch silently
            }
            catch (Exception ex)
            {
                // On failure, the spinner is stopped and the choices are cleared before the error
                // is shown.
                Spinner.ghv();
                Buckets.SetChoices(new List<String>());
                Status.ShowError(ex, null);
            }
            finally
            {
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Shows the file browser for the selected bucket.
        /// </summary>
        public string Evaluate(string path, bool folderMode)
        {
            // The bucket text is resolved against the project's parameters before it is passed to
            // QueryContext.
            String value = GetBucket().GetTextValue(GetProject().Parameters);

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                using (var queryContext = new QueryContext(GetDataConnector(), value, folderMode, null))
                {
                    // The wait cursor covers only the creation of QueryContext and is cleared
                    // before the modal dialog opens. The context is disposed once the dialog
                    // returns.
                    Mouse.OverrideCursor = null;
                    return FileBrowserDialog.ShowFileBrowser(queryContext, path, null, null, null, false, folderMode, false, String.Empty, null);
                }
            }
            catch (Exception e)
            {
                // On any failure the cursor is reset, a message is shown and null is returned
                // instead of a path.
                Mouse.OverrideCursor = null;
                global::MessageService.ShowError(ResourceStrings.Lookup(1419662055) + e.Message, null);
                return null;
            }
        }

        /// <summary>
        /// Cancels a running load of the buckets.
        /// </summary>
        public void Dispose()
        {
            // Signals the token passed to the current ListBucketsAsync call; no new load is
            // started here.
            _cancellationTokenSource?.Cancel();
        }

        private DataConnectorDefinition GetDefinition()
        {
            return Selector.tvx();
        }

        private TypifiedText GetBucket()
        {
            return Buckets.TypifiedText;
        }

        private void SetBucket(TypifiedText value)
        {
            Buckets.TypifiedText = value;
        }

        public bool IsComplete()
        {
            // Complete means a non-empty connector definition and a bucket with a value. Unlike
            // IsValid, it does not run the controls' validation.
            return !GetDefinition().IsEmpty && GetBucket().HasValue;
        }
    }
}
