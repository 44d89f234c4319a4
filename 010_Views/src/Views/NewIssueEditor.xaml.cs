/*
 * A WPF user control that gathers the fields for a new board issue, checks them, and creates the
 * issue on the connected server. The fields are title, description, type, state, and an optional
 * due date, assignee and dataset attachment. ResetForm starts the issue type and state lookups,
 * fills the connection label and the default attachment name, and refreshes visibility. The toggle
 * handlers and both lookups all finish in doUpdateOpenStates, which works out which sub-panels
 * show. SubmitAsync validates the inputs and passes them to CreateIssueAsync, which resolves the
 * board, can export the dataset to a server file, and then sends the create request. One
 * CancellationTokenSource, replaced on each create and cancelled by CancelPending, links the async
 * work, while SubmitStarted and SubmitCompleted bracket the busy part of a submission for the
 * host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;

namespace Views
{
    // ReSharper disable once RedundantExtendsListEntry
    internal sealed partial class IssueCreatePanel : UserControl
    {
        // -- Events --

        public event EventHandler? SubmitStarted;
        public event EventHandler? SubmitCompleted;
        /// <summary>
        /// Raised only from boardLink_OnClick, and only when the connection test for the selected
        /// board code returns true.
        /// </summary>
        public event EventHandler? DataChanged;
        /// <summary>
        /// Raised once an issue has been created on the server.
        /// </summary>
        public event EventHandler? Completed;


        // -- Attributes --

        private CancellationTokenSource? _cancellationToken;
        /// <summary>
        /// Set by the host through SetDataset. CreateIssueAsync dereferences it with ! only when
        /// the attach toggle is on, so with an attachment requested a null here fails inside the
        /// try block and surfaces as an "Uploading of dataset failed" exception.
        /// </summary>
        private IDataset? _datasetToUpload;
        private AnalysisView _analysisView;
        /// <summary>
        /// True only from just before SubmitStarted is raised until the finally block of
        /// CreateIssueAsync; exposed through IsBusy.
        /// </summary>
        private bool _busyState;
        /// <summary>
        /// Exposed through IsUploading. It is set only once the server accepts the issue, and
        /// always to true; nothing in this class sets it back to false, not even ResetForm.
        /// </summary>
        private bool _isClean = false;
        /// <summary>
        /// Holds the value given to SetTitlePrefix; ResetForm uses it as the start of the default
        /// attachment file name.
        /// </summary>
        private string _startFileName = string.Empty;
        /// <summary>
        /// Captured from the label's design-time text on the first ResetForm. Later resets format
        /// from this saved template rather than from the already formatted label, so the selected
        /// space name is inserted fresh each time instead of being formatted twice.
        /// </summary>
        private string? _connectionTemplate;

        /// <summary>
        /// One service instance serves both the issue type and issue state lookups, so it can also
        /// cancel each of them.
        /// </summary>
        private readonly IssueService _issueService = new IssueService();


        // -- Initialization --

        public IssueCreatePanel()
        {
            InitializeComponent();

            // We need absolute control over our pixels...
            this.UseLayoutRounding = false;

            // Adds the control bar button that runs doResetClicked, which simply calls ResetForm.
            controlBar.AddRowButton(ResourceStrings.ResolveString(548666039),
                                    75,
                                    10,
                                    HorizontalAlignment.Center,
                                    doResetClicked);
        }


        // -- Interface --

        public IDataset GetDataset() => _datasetToUpload;
        public void SetDataset(IDataset value) => _datasetToUpload = value;


        /// <summary>
        /// CreateIssueAsync replaces a view for which AnalysisView.IsNullOrEmpty is true with a new
        /// AnalysisView before exporting.
        /// </summary>
        public AnalysisView GetAnalysisView() => _analysisView;
        public void SetAnalysisView(AnalysisView value) => _analysisView = value;


        /// <summary>
        /// Backed by _startFileName; read only when ResetForm builds the default attachment name.
        /// </summary>
        public string GetTitlePrefix() => _startFileName;
        public void SetTitlePrefix(string value) => _startFileName = value;


        // Properties

        public bool IsBusy() => _busyState;
        private void SetIsBusy(bool value) => _busyState = value;

        /// <summary>
        /// Reports _isClean, which turns true after a successful create, not while the transfer is
        /// running.
        /// </summary>
        public bool IsUploading() => _isClean;
        private void SetIsUploading(bool value) => _isClean = value;


        // -- Arrangement Event Handlers --

        private void DueDateToggle_OnClick(object sender, RoutedEventArgs e)
        {
            // Each picker's visibility follows its toggle's IsChecked, so re-running the
            // visibility pass is all a toggle click needs.
            doUpdateOpenStates();
        }

        private void AssigneeToggle_OnClick(object sender, RoutedEventArgs e)
        {
            doUpdateOpenStates();
        }

        private void AttachToggle_OnClick(object sender, RoutedEventArgs e)
        {
            doUpdateOpenStates();
        }

        private async void boardLink_OnClick(object sender, RoutedEventArgs e)
        {
            // DataChanged is raised only when the connection test for the selected board code
            // succeeds; on false the click has no further effect.
            if (await FileBrowserLauncher.TestConnectionAsync(getBoardCode()))
            {
                RaiseDataChanged(EventArgs.Empty);
            }
        }

        private void doResetClicked(object sender, RoutedEventArgs e)
        {
            ResetForm();
        }


        // -- Methods --

        public void ResetForm()
        {
            // Clears any earlier error first; a lookup that fails during this reset sets a new
            // one.
            this.controlBar.SetOutstandingError(null, null, string.Empty);

            // ??= keeps the first captured template, so later resets reuse it.
            _connectionTemplate ??= this.currentConnection.Text;
            this.currentConnection.Text = string.Format(_connectionTemplate,
                                                        ServerLinkManager.GetSelectedSpaceName());

            // Refresh the content views...
            doRefreshIssueTypes();
            // Both refreshes are async void, so ResetForm goes on without waiting for them. Each
            // calls doUpdateOpenStates again in its finally block once its result arrives.
            doRefreshIssueStates();

            this.FolderInput.ConfigureAsyncAction(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
                                                  ResourceStrings.ResolveString(548614936),
                                                  browseFolderAsync);

            // Prepare the attachment
            setAttachmentName(GetTitlePrefix() +
                              ResourceStrings.ResolveString(548604189) +
                              DateTime.Now.Date.ToString(ResourceStrings.ResolveString(548417650)));

            // We will need to update the coupled text views...
            doUpdateGroupItemsLabel();

            // After the default attachment name is set to prefix, resource separator and today's
            // date in a resource format, and the path label is rebuilt, this pass brings panel
            // visibility up to date.
            doUpdateOpenStates();
        }


        /// <summary>
        /// Derives visibility from current state alone. The control bar shows when authentication
        /// is needed. The busy lockdown shows when none is needed and IsUploading is false. The
        /// spinner shows when IsUploading is true. Each picker follows its toggle. For example,
        /// after a successful create with no login pending, the lockdown hides and the spinner
        /// shows.
        /// </summary>
        private void doUpdateOpenStates()
        {
            // Show/hide the login editor...
            WpfUtil.SetVisibility(controlBar.NeedsAuthentication(), controlBar);

            // Show/hide the busy lockdown...
            WpfUtil.SetVisibility(!controlBar.NeedsAuthentication() && !IsUploading(),
                                  containerBusyLockdown);

            WpfUtil.SetVisibility(IsUploading(),
                                  spinnerBusyLoading);

            WpfUtil.SetVisibility(isIssueDueDateSelected(),
                                  DueDatePicker);

            WpfUtil.SetVisibility(isGroupAssigneeSelected(),
                                  AssigneePicker);

            WpfUtil.SetVisibility(isAttachmentSelected(),
                                  AttachGrid);
        }


        /// <summary>
        /// Checks run in the order of the form and stop at the first failure, so only one problem
        /// is reported per submit. Due date, assignee and attachment checks apply only when their
        /// toggles are on.
        /// </summary>
        private bool doVerifyInputFields()
        {
            if (!this.boardSelector.IsValid()) return false;
            if (!this.cb_issueType.ValidateSelection("Issue type not valid", null)) return false;
            if (!this.cb_issueState.ValidateSelection("Issue state cannot be empty", null)) return false;

            if (!this.txt_issueTitle.ValidateInput("Issue title cannot be empty", false, null, false)) return false;

            if (isIssueDueDateSelected() && !this.DueDatePicker.ValidateSelectedDate(true, null)) return false;

            // The assignee is checked through TryExecuteAction; a false result stops validation.
            if (isGroupAssigneeSelected() && !this.AssigneePicker.TryExecuteAction(null)) return false;

            if (isAttachmentSelected())
            {
                if (!this.FileNameInput.ValidateInput("File path cannot be empty", false, null, false))
                {
                    return false;
                }

                // Only the trimmed user-entered name is checked, because the extension is appended
                // later in CreateIssueAsync. A name such as "a/b" contains a character from
                // Path.GetInvalidFileNameChars, so it gets focus and an error dialog.
                if (getAttachmentName().IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    FileNameInput.Focus();
                    MessageDialogs.ShowError("Filename prefix contains invalid characters", this);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Stops the current create, both lookups, the assignee lookup and the board load.
        /// </summary>
        public void CancelPending()
        {
            _cancellationToken?.Cancel();
            _issueService?.CancelIssueTypes();
            _issueService?.CancelIssueStates();
            AssigneePicker.CancelLookup();
            boardSelector.CancelLoad();
        }


        public async Task<bool> SubmitAsync()
        {
            // A validation failure returns false without an exception. CreateIssueAsync, however,
            // throws on guard and server failures, so callers must handle both outcomes.
            if (!doVerifyInputFields()) return false;
            // When a toggle is off, an empty assignee or a null due date is passed, so values left
            // in a hidden picker do not reach the request.
            return await CreateIssueAsync(getGroupPath(),
                                          getIssueTitle(),
                                          getIssueDescription(),
                                          getIssueTypeId(),
                                          getIssueStateId(),
                                          isGroupAssigneeSelected() ? getIssueAssignment() : string.Empty,
                                          isIssueDueDateSelected() ? getIssueDueDate() : null,
                                          isAttachmentSelected(),
                                          getAttachmentFolder(),
                                          GetDataset(),
                                          GetAnalysisView());
        }


        private async Task<string> browseFolderAsync(string path)
        {
            // The window that contains this control is passed along with the current path.
            return await FileBrowserLauncher.BrowseLocalFileAsync(path, Window.GetWindow(this));
        }


        private string getBoardCode() => boardSelector.GetSelectedBoardCode();

        private string getBoardName() => boardSelector.GetSelectedBoardName();

        /// <summary>
        /// The board code is preferred; when it is null or empty the board name is used instead.
        /// For example, code "" and name "Team" give "Team".
        /// </summary>
        private string getGroupPath()
        {
            if (!string.IsNullOrEmpty(getBoardCode()))
            {
                return getBoardCode();
            }

            return getBoardName();
        }

        /// <summary>
        /// A null SelectedValue gives null, which the CreateIssueAsync guard then rejects as empty.
        /// </summary>
        private string getIssueStateId() => (string)cb_issueState.SelectedValue;

        private string getIssueTypeId() => (string)cb_issueType.SelectedValue;

        private string getIssueDescription() => txt_issueDescription.Text.Trim();

        private string getIssueTitle() => txt_issueTitle.Text.Trim();

        /// <summary>
        /// A null (indeterminate) IsChecked counts as unchecked, and the same holds for the other
        /// two toggles.
        /// </summary>
        private bool isIssueDueDateSelected() => DueDateToggle.IsChecked.GetValueOrDefault();

        private DateTime? getIssueDueDate() => DueDatePicker.SelectedDate;

        private bool isGroupAssigneeSelected() => AssigneeToggle.IsChecked.GetValueOrDefault();

        private string getIssueAssignment() => AssigneePicker.GetUserId();

        private bool isAttachmentSelected() => AttachToggle.IsChecked.GetValueOrDefault();

        private string getAttachmentFolder() => FolderInput.Text.Trim();

        private string getAttachmentName() => FileNameInput.Text.Trim();

        private void setAttachmentName(string value) => FileNameInput.Text = value;


        /// <summary>
        /// Any earlier type lookup is cancelled first, so overlapping resets do not race. The
        /// service returns a (items, error) tuple, and a non-null error is rethrown so that it
        /// takes the same catch path as thrown ones. Cancellation is ignored and leaves the list as
        /// it was. Other failures clear the list and report on the control bar.
        /// </summary>
        private async void doRefreshIssueTypes()
        {
            try
            {
                _issueService.CancelIssueTypes();

                var getResult = await _issueService.GetIssueTypesAsync();

                if (getResult.Item2 != null)
                {
                    throw getResult.Item2;
                }

                this.cb_issueType.ItemsSource = getResult.Item1;
            }
            catch (OperationCanceledException ) { }
            catch (Exception _ex)
            {
                this.cb_issueType.ItemsSource = null;

                this.controlBar.SetOutstandingError(_ex, null, string.Empty);
            }
            finally
            {
                this.doUpdateOpenStates();
            }
        }


        /// <summary>
        /// Same pattern as the type lookup, applied to the issue state list and its own
        /// cancellation.
        /// </summary>
        private async void doRefreshIssueStates()
        {
            try
            {
                _issueService.CancelIssueStates();

                var getResult = await _issueService.GetIssueStatesAsync();

                if (getResult.Item2 != null)
                {
                    throw getResult.Item2;
                }

                this.cb_issueState.ItemsSource = getResult.Item1;
            }
            catch (OperationCanceledException) { }
            catch (Exception _ex)
            {
                this.cb_issueState.ItemsSource = null;

                this.controlBar.SetOutstandingError(_ex, null, string.Empty);
            }
            finally
            {
                this.doUpdateOpenStates();
            }
        }


        public async Task<bool> CreateIssueAsync(string group,
                                                 string title,
                                                 string decription,
                                                 string issueType,
                                                 string issueState,
                                                 string? issueAssignment,
                                                 DateTime? issueDueDate,
                                                 bool hasAttachment,
                                                 string attachmentFolder,
                                                 IDataset? dataset,
                                                 AnalysisView analysisView)
        {
            // The guards throw before any UI state changes, so a rejected call raises no events
            // and leaves the busy flag untouched.
            if ((ServerLinkManager.GetSelectedServerLink() == null) ||
                (ServerLinkManager.GetConnectionState() != ConnectionState.Connected))
            {
                throw new Exception("Server not available");
            }

            if (string.IsNullOrEmpty(title))
            {
                throw new Exception("Title must not be empty");
            }

            if (string.IsNullOrEmpty(issueType))
            {
                throw new Exception("Issue type must not be empty");
            }

            if (string.IsNullOrEmpty(issueState))
            {
                throw new Exception("Issue state must not be empty");
            }

            if (string.IsNullOrEmpty(group))
            {
                throw new Exception("Group name must not be empty");
            }

            // The busy cursor is disposed when the method exits, including the early return when
            // the user declines to overwrite and every exception path.
            using var busyCursor = BusyCursorScope.Begin();

            // Any earlier create is cancelled and its source replaced, so CancelPending and every
            // call below use this call's token.
            _cancellationToken?.Cancel();
            _cancellationToken = new CancellationTokenSource();

            var serverConnection = await ServerConnections.GetConnectionProvider()
                .GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(),
                                          _cancellationToken.Token);

            // The group is a board code or a board name (see getGroupPath). An error result or a
            // missing board throws an exception whose message starts with the same resource text.
            var groupBoard = await serverConnection!.ApiClient.BoardsGetItem(serverConnection!.ApiSession,
                                                                             serverConnection!.SpaceName,
                                                                             group,
                                                                             _cancellationToken.Token);
            if (groupBoard.IsError)
            {
                throw new Exception(ResourceStrings.ResolveString(548497136) + groupBoard.ErrorValue);
            }

            if (groupBoard.ResultValue == null)
            {
                throw new Exception(ResourceStrings.ResolveString(548497136) + group);
            }

            string attachmentFilename = string.Empty;
            string attachmentPath = string.Empty;

            // The attachment path is built from the folder, a resource separator, and the name
            // plus a resource suffix. doUpdateGroupItemsLabel shows the same path. If that file
            // already exists and the user declines to overwrite it, the method returns false
            // before busy mode starts, so no submit events are raised.
            if (hasAttachment)
            {
                attachmentFilename = getAttachmentName() + ResourceStrings.ResolveString(548609004);

                attachmentPath = FileBrowserItem.CombinePath(attachmentFolder,
                                                             attachmentFilename,
                                                             ResourceStrings.ResolveString(548617599),
                                                             false);

                var exists = await serverConnection!.ApiClient.SpaceFileExistsAsync(serverConnection!.ApiSession,
                                                                                     serverConnection!.SpaceName,
                                                                                     attachmentPath,
                                                                                     _cancellationToken.Token);

                if (exists && !MessageDialogs.ConfirmYesNo("Overwrite the existing file on the server?", this))
                {
                    return false;
                }
            }

            // Enter the busy mode...
            SetIsBusy(true);
            // Raised only after every pre-check has passed; from here on the finally block always
            // raises SubmitCompleted.
            RaiseSubmitStarted(EventArgs.Empty);
            doUpdateOpenStates();

            // Null means no attachment, false means the upload started but did not finish, and
            // true means it finished. The catch block tests for false, so a failing export reads
            // "Uploading of dataset failed", while a failing create after a finished upload reads
            // "Creation of issue failed".
            bool? uploadSucceeded = null;

            try
            {
                IssueAttachment.FileReference? fileAttachment = null;

                if (hasAttachment)
                {
                    uploadSucceeded = false;

                    // Transfer progress drives UploadProgress through doReportProgress only while
                    // the export runs. The handlers are removed after it, and again in finally in
                    // case the export throws.
                    serverConnection!.ApiClient.OnDataDownloadProgress += doReportProgress;
                    serverConnection!.ApiClient.OnDataUploadProgress += doReportProgress;

                    fileAttachment = new IssueAttachment.FileReference { Path = attachmentPath };

                    // The dataset's fields are produced with this call's token, so cancelling
                    // stops both reading and uploading.
                    await DatasetExportDriver.RunQuickExportToServerAsync(dataset!.ToFields(_cancellationToken.Token),
                                                                          (AnalysisView.IsNullOrEmpty(analysisView) ?
                                                                                new AnalysisView() : analysisView),
                                                                          serverConnection!,
                                                                          attachmentFolder,
                                                                          attachmentFilename,
                                                                          false,
                                                                          _cancellationToken.Token);

                    serverConnection!.ApiClient.OnDataDownloadProgress -= doReportProgress;
                    serverConnection!.ApiClient.OnDataUploadProgress -= doReportProgress;

                    uploadSucceeded = true;
                }

                // BoardId comes from the board resolved above rather than from the group string.
                var argument = new Morph.DataDrivers.ExtendedMorphSdk.Model.CreateIssueRequest
                {
                    Title = title,
                    Description = decription, 
                    BoardId = groupBoard.ResultValue!.Id,
                    IssueType = new IssueType { Id = issueType },
                    State = new IssueState { Id = issueState },
                    DueDateLocal = issueDueDate // already has local time...
                };

                // Optional:
                if (!string.IsNullOrEmpty(issueAssignment))
                {
                    // An empty or null assignment gives Nobody, so the request always carries an
                    // explicit assignee value.
                    argument.Assignee = new Morph.CSContracts.Actions.ServerUserDefinition
                                                        .MaterializedServerUser
                                                        .Explicit(issueAssignment); 
                }
                else
                {
                    argument.Assignee = new Morph.CSContracts.Actions.ServerUserDefinition
                                                        .MaterializedServerUser
                                                        .Nobody();
                }

                // Set only when an attachment was uploaded; the reference points at the same
                // server path that was written.
                if (fileAttachment != null)
                {
                    var fileRef = new Morph.DataDrivers.ExtendedMorphSdk.Model
                                                        .SetIssueAttachmentRequest
                                                        .SetFileReference
                    {
                        Path = fileAttachment.Path
                    };

                    argument.Attachments = [fileRef];
                }

                var result = await serverConnection!.ApiClient.CreateIssue(serverConnection!.ApiSession,
                                                                           serverConnection!.SpaceName,
                                                                           argument,
                                                                           _cancellationToken.Token);

                // A server-side error becomes an exception here and is wrapped with the creation
                // prefix by the catch block.
                if (result.IsError)
                {
                    throw new Exception(result.ErrorValue.Message);
                }

                // Mark as clean...
                SetIsUploading(true);

                // Completed is raised before the finally block runs, so hosts see it before
                // SubmitCompleted.
                Completed?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                // Throws a new plain Exception that keeps only the prefixed message of the
                // original, not its type.
                throw new Exception((uploadSucceeded == false ? "Uploading of dataset failed: " : "Creation of issue failed: ") +
                                    ex.Message);
            }
            finally
            {
                // Runs on success, failure and cancellation alike. It resets progress, leaves busy
                // mode, refreshes visibility and then raises SubmitCompleted.
                UploadProgress.Value = 0;
                if (hasAttachment)
                {
                    serverConnection!.ApiClient.OnDataDownloadProgress -= doReportProgress;
                    serverConnection!.ApiClient.OnDataUploadProgress -= doReportProgress;
                }

                SetIsBusy(false);
                doUpdateOpenStates();

                RaiseSubmitCompleted(EventArgs.Empty);
            }
        }


        private void doReportProgress(object? sender, FileTransferProgressEventArgs e)
        {
            // Progress events may come from a non-UI thread, so the update is marshalled to the
            // application dispatcher with the blocking Invoke.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.UploadProgress.Value = e.Percent;
            });
        }


        private void FolderInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A change to either the folder or the file name rebuilds the same path label.
            doUpdateGroupItemsLabel();
        }

        private void FileNameInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            doUpdateGroupItemsLabel();
        }


        /// <summary>
        /// Builds the folder, a resource separator only if the folder is non-empty, then the name
        /// and the resource suffix. For example, folder "data" and name "x" give "data", separator,
        /// "x", suffix, while an empty folder gives just "x" and the suffix. The text goes into
        /// UploadProgress, the same control whose Value shows transfer progress.
        /// </summary>
        private void doUpdateGroupItemsLabel()
        {
            if (!string.IsNullOrEmpty(getAttachmentFolder()))
            {
                this.UploadProgress.Text = getAttachmentFolder() + ResourceStrings.ResolveString(548617599);
            }
            else this.UploadProgress.Text = string.Empty;

            UploadProgress.Text += getAttachmentName() + ResourceStrings.ResolveString(548609004);
        }


        protected void RaiseSubmitStarted(EventArgs e)
        {
            SubmitStarted?.Invoke(this, e);
        }

        protected void RaiseSubmitCompleted(EventArgs e)
        {
            SubmitCompleted?.Invoke(this, e);
        }

        protected void RaiseDataChanged(EventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }
    }
}
