namespace Editors
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using Morph.CSContracts.Boards.Issues;
  using Morph.CSContracts.Configuration;
  using Morph.CSContracts.Util;
  using Morph.DataDrivers.ExtendedMorphSdk;
  using Morph.Global.Configuration;

  /// <summary>
  ///   Interaction logic for IssueDialog.xaml
  /// </summary>
  internal sealed partial class IssueEditDialog
  {
    #region Fields

    /// <summary>
    ///   The board the issue belongs to.
    /// </summary>
    private Guid m_boardId;

    /// <summary>
    ///   The issue this dialog works on.
    /// </summary>
    private Issue m_issue;

    /// <summary>
    ///   The client this dialog works on.
    /// </summary>
    private IssueServiceClient m_morphClient;

    #endregion

    #region Constructors & Destructors

    /// <summary>
    ///   The constructor.
    /// </summary>
    public IssueEditDialog()
    {
      this.InitializeComponent();
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Get the board id.
    /// </summary>
    /// <returns></returns>
    public Guid GetBoardId()
    {
      return this.m_boardId;
    }

    /// <summary>
    ///   Set the board id.
    /// </summary>
    /// <param name="d"></param>
    public void SetBoardId(Guid d)
    {
      this.m_boardId = d;
    }

    /// <summary>
    ///   Get the issue.
    /// </summary>
    /// <returns></returns>
    public Issue GetIssue()
    {
      return this.m_issue;
    }

    /// <summary>
    ///   Set the issue.
    /// </summary>
    /// <param name="d"></param>
    public void SetIssue(Issue d)
    {
      this.m_issue = d;
    }

    /// <summary>
    /// The issue title from the UI.
    /// </summary>
    /// <returns></returns>
    private string GetIssueTitle()
    {
      return this.IssueTitleTextBox.Text.Trim();
    }

    /// <summary>
    ///   Set the issue title in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueTitle(string d)
    {
      this.IssueTitleTextBox.Text = d;
    }

    /// <summary>
    ///   Set the issue Slug in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueSlug(string d)
    {
      this.IssueSlugTextBox.Text = d;
    }

    /// <summary>
    ///   Set the issue creation date in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueCreatedDate(DateTime? d)
    {
      // The "f" format gives the full date with a short time, in the current culture.
      this.CreatedDateLabel.Text = d.HasValue ? string.Format("{0:f}", d.Value) : string.Empty;
    }
    /// <summary>
    ///   Get the issue type from the UI.
    /// </summary>
    /// <returns></returns>
    private IssueType GetIssueType()
    {
      return this.IssueTypeComboBox.SelectedItem as IssueType;
    }

    /// <summary>
    ///   Set the issue type in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueType(IssueType d)
    {
      if (d == null)
      {
        this.IssueTypeComboBox.SelectedItem = null;
        return;
      }

      var lookupItems = this.IssueTypeComboBox.ItemsSource as IEnumerable<IssueType>;
      // If the types failed to load, ItemsSource is never set, so the selection is left unchanged.
      if (lookupItems != null)
      {
        // The match is on Id rather than by reference, because the issue's type and the loaded
        // list are separate objects. SingleOrDefault throws if two loaded types share an Id. If
        // none matches, the selection becomes null.
        this.IssueTypeComboBox.SelectedItem = lookupItems.SingleOrDefault(issueType => issueType.Id == d.Id);
      }
    }

    /// <summary>
    ///   Get the issue description from the UI.
    /// </summary>
    /// <returns></returns>
    private string GetIssueDescription()
    {
      return this.IssueDescriptionTextBox.Text.Trim();
    }

    /// <summary>
    ///   Set the issue description in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueDescription(string d)
    {
      this.IssueDescriptionTextBox.Text = d;
    }

    /// <summary>
    ///   Get whether the issue has a due date from the UI.
    /// </summary>
    /// <returns></returns>
    private bool GetIssueDueDateCheckBox()
    {
      // Value throws if IsChecked is null, which would happen if the checkbox were three-state and
      // left undetermined.
      return this.IssueDueDateCheckBox.IsChecked.Value;
    }

    /// <summary>
    ///   Set whether the issue has a due date in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueDueDateCheckBox(bool d)
    {
      this.IssueDueDateCheckBox.IsChecked = d;
    }

    /// <summary>
    ///   Get the issue due date from the UI.
    /// </summary>
    /// <returns></returns>
    private DateTime? GetIssueDueDatesDatePicker()
    {
      return this.IssueDueDateDatePicker.SelectedDate;
    }

    /// <summary>
    ///   Set the issue due date in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueDueDatesDatePicker(DateTime? d)
    {
      this.IssueDueDateDatePicker.SelectedDate = d;
    }

    /// <summary>
    ///   Get the issue attachments from the UI.
    /// </summary>
    /// <returns></returns>
    private List<IssueAttachment> GetIssueAttachments()
    {
      // The list is copied, so later edits in the view do not change the list sent in a request.
      return new List<IssueAttachment>(this.IssueAttachmentCollectionView.GetAttachments());
    }

    /// <summary>
    ///   Set the issue attachments in the UI.
    /// </summary>
    /// <param name="d"></param>
    private void SetIssueAttachments(List<IssueAttachment> d)
    {
      // The attachments are wrapped in a new collection, so edits in the view do not change the
      // issue's own list.
      this.IssueAttachmentCollectionView.SetAttachments(new ObservableCollection<IssueAttachment>(d));
    }

    /// <summary>
    ///   Validate the user input, moving to the tab that holds an invalid value.
    /// </summary>
    /// <returns></returns>
    private bool ValidateInput()
    {
      // The checks run in screen order and stop at the first failure, so only one problem is
      // reported at a time.
      if (!this.IssueTitleTextBox.acir(LocalizedStrings.mal(977517957), false, null))
      {
        return false;
      }

      if (!this.IssueTypeComboBox.tcv(LocalizedStrings.mal(977496426), null))
      {
        return false;
      }

      // The date picker is checked only when the due-date box is ticked. If it fails, the callback
      // switches to the details tab so the invalid control is visible.
      if (this.GetIssueDueDateCheckBox() && !this.IssueDueDateDatePicker.rhh(true, this.SelectOverviewTab))
      {
        return false;
      }

      // If an attachment is invalid, the callback switches to the attachments tab.
      if (!this.IssueAttachmentCollectionView.ValidateAttachments(this.SelectAttachmentsTab))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    ///   Release the client used to load the issue types.
    /// </summary>
    private void CloseClient()
    {
      this.m_morphClient?.kuw();
    }

    /// <summary>
    ///   Initialize the UI based on whether we're looking at a create or view.
    /// </summary>
    private void InitializeView()
    {
      // The error area is shown only when the error control reports it has something to show.
      WpfUtil.SetVisibility(this.IssueDialogErrorControl.xwu(), this.IssueDialogErrorControl);

      // A new issue hides the created date, slug and tab control, so a new issue cannot get a
      // description, due date or attachments here.
      if (!this.IsNewIssue())
      {
        WpfUtil.SetVisibility(true, this.CreatedDateLabel, this.SlugLabel, this.IssueSlugTextBox,
          this.IssueDialogTabControl);
        // For an existing issue, the picker is shown only while the due-date box is ticked.
        // Checked and Unchecked events from any toggle button re-run this method through
        // UI_Configure_Click.
        WpfUtil.SetVisibility(this.GetIssueDueDateCheckBox(), this.IssueDueDateDatePicker);
        return;
      }

      WpfUtil.SetVisibility(false, this.CreatedDateLabel, this.SlugLabel, this.IssueSlugTextBox,
        this.IssueDialogTabControl);
    }

    /// <summary>
    ///   Select the issue overview tab.
    /// </summary>
    private void SelectOverviewTab()
    {
      this.IssueDialogTabControl.SelectedItem = this.DetailsTabItem;
    }

    /// <summary>
    ///   Select the issue attachments tab.
    /// </summary>
    private void SelectAttachmentsTab()
    {
      this.IssueDialogTabControl.SelectedItem = this.AttachmentsTab;
    }

    /// <summary>
    ///   Refresh the visibility of the UI parts.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UI_Configure_Click(object sender, RoutedEventArgs e)
    {
      this.InitializeView();
    }

    /// <summary>
    ///   Load the issue types the user can choose from.
    /// </summary>
    /// <returns></returns>
    private async Task InitializeBoard()
    {
      // This client is kept in a field so CloseClient can release it when the dialog closes. The
      // create and update calls use their own short-lived clients.
      this.CloseClient();
      this.m_morphClient = new IssueServiceClient();
      // Item2 carries any failure, and Item1 is used only when Item2 is null.
      Tuple<IEnumerable, Exception> issueTypes = await this.m_morphClient.kuv(null);
      if (issueTypes.Item2 == null)
      {
        this.IssueTypeComboBox.ItemsSource = issueTypes.Item1;
      }
      else
      {
        this.IssueDialogErrorControl.vrp(issueTypes.Item2, null);
      }

      // The view is refreshed here as well, so that an error from loading the types becomes
      // visible.
      this.InitializeView();
    }

    /// <summary>
    ///   Initialize the data we care about.
    /// </summary>
    private async void InitializeUi()
    {
      // The issue types must be loaded into the combo box first, since SetIssueType can only
      // select an item found in ItemsSource.
      await this.InitializeBoard();

      this.SetIssueTitle(this.GetIssue().Title);
      this.SetIssueType(this.GetIssue().IssueType);
      this.SetIssueSlug(this.GetIssue().Slug);
      this.SetIssueCreatedDate(this.GetIssue().CreatedUTC);
      this.SetIssueDescription(this.GetIssue().Description);
      // The checkbox is ticked only when the issue already has a local due date, and the picker is
      // filled only in that case.
      this.SetIssueDueDateCheckBox(this.GetIssue().DueDateLocal != null);

      if (this.GetIssueDueDateCheckBox())
      {
        this.SetIssueDueDatesDatePicker(this.GetIssue().DueDateLocal.Value);
      }

      this.SetIssueAttachments(this.GetIssue().Attachments);

      this.InitializeView();
    }

    /// <summary>
    ///   Read the configuration and set the state of the window.
    /// </summary>
    private void ReadConfiguration()
    {
      ConfigurationUtil.ReadWindowLocationAndSize(this, ExplorerConfiguration.IssueDialogLocationAndSize);
    }

    /// <summary>
    ///   Save the state of the window.
    /// </summary>
    private void SaveConfiguration()
    {
      ConfigurationUtil.SaveWindowLocationAndSize(this, ExplorerConfiguration.IssueDialogLocationAndSize);
    }

    /// <summary>
    ///   Run the dialog as required.
    /// </summary>
    /// <param name="issue">The issue to deal with, or null.</param>
    /// <param name="boardId">The board the issue belongs to.</param>
    /// <param name="owner">The owner of the dialog (typically a "this")</param>
    /// <returns>The issue we've either updated or created.</returns>
    public static Issue ShowIssueDialog(Issue issue, Guid boardId, Window owner)
    {
      var issueToUse = issue;

      // A null issue becomes an empty Issue whose Id is Guid.Empty, which IsNewIssue treats as
      // create mode.
      if (issueToUse == null)
      {
        issueToUse = new Issue();
      }

      var dlg = new IssueEditDialog();
      dlg.SetIssue(issueToUse);
      dlg.SetBoardId(boardId);

      dlg.Owner = owner;
      var result = dlg.ShowDialog();
      // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed. Closing
      // or cancelling returns null.
      if (result == true)
      {
        return dlg.GetIssue();
      }

      // Dialog was closed (Cancel)
      return null;
    }

    /// <summary>
    ///   Run the dialog as required.
    /// </summary>
    /// <param name="boardId">The board the issue belongs to.</param>
    /// <param name="owner">The owner of the dialog (typically a "this")</param>
    /// <returns>The issue we've either updated or created.</returns>
    public static Issue ShowIssueDialog(Guid boardId, Window owner)
    {
      return IssueEditDialog.ShowIssueDialog(null, boardId, owner);
    }
    /// <summary>
    ///   What to do when the dialog has loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);
      // InitializeUi is async void, so this handler returns before loading finishes, and
      // exceptions raised inside it are not seen here.
      this.InitializeUi();
    }

    /// <summary>
    ///   What to do just before the dialog is Initialized
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);

      // Content height and width.
      this.SizeToContent = SizeToContent.Manual;
      this.ResizeMode = ResizeMode.CanResizeWithGrip;

      // The saved location and size are applied during initialization, before the window is first
      // shown.
      this.ReadConfiguration();
    }

    /// <summary>
    ///   What to do when the dialog is closing.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosing(CancelEventArgs e)
    {
      // The client is released before the window's position and size are saved and before the base
      // close logic runs.
      this.CloseClient();
      this.SaveConfiguration();
      base.OnClosing(e);
    }

    /// <summary>
    ///   Is the dialog in "create" or "view" mode?
    /// </summary>
    /// <returns></returns>
    private bool IsNewIssue()
    {
      // An Id of Guid.Empty means the issue has never been saved on the server.
      return this.GetIssue().Id == Guid.Empty;
    }

    /// <summary>
    ///   Tell Morph to update an issue based on UI data.
    /// </summary>
    private async Task<bool> UpdateIssueInMorph()
    {
      // State, SystemState and Slug are copied from the loaded issue because the dialog has no
      // controls to edit them.
      var issueToSend = new ExtendedMorphServerApiClient.UpdateIssueRequest
      {
        Title = this.GetIssueTitle(), Type = this.GetIssueType(), State = this.GetIssue().State,
        Description = this.GetIssueDescription(), SystemState = this.GetIssue().SystemState,
        Slug = this.GetIssue().Slug, Attachments = this.GetIssueAttachments()
      };
      // With the box unticked, DueDateLocal is never assigned, so the request keeps whatever
      // default UpdateIssueRequest gives it.
      if (this.GetIssueDueDateCheckBox())
      {
        // Value is read without a check because ValidateInput has already run the date picker
        // check whenever the box is ticked.
        issueToSend.DueDateLocal = this.GetIssueDueDatesDatePicker().Value;
      }

      var updateClient = new IssueServiceClient();
      var result = await updateClient.kup(issueToSend);
      updateClient.kuw();
      if (result.Item2 != null)
      {
        var actualException = HelperUtil.FlattenException(result.Item2, null);
        DialogHelper.msj("Failed to update issue. Exception was: " + actualException.Message);
        return false;
      }

      // The server's response replaces the held issue, so ShowIssueDialog returns what the server
      // stored rather than what the user typed.
      this.SetIssue(result.Item1);
      return true;
    }

    /// <summary>
    ///   Tell Morph to create an issue based on UI data.
    /// </summary>
    private async Task<bool> CreateIssueInMorph()
    {
      var issueToSend = new ExtendedMorphServerApiClient.CreateIssueRequest
      {
        BoardId = this.GetBoardId(),
        Title = this.GetIssueTitle(),
        IssueType = this.GetIssueType(),
        State = new IssueState { Id = LocalizedStrings.mal(977393356) },
        Attachments = this.GetIssueAttachments()
      };
      var createClient = new IssueServiceClient();
      var result = await createClient.kun(issueToSend);
      createClient.kuw();
      if (result.Item2 != null)
      {
        var actualException = HelperUtil.FlattenException(result.Item2, null);
        DialogHelper.msj("Failed to create issue. Exception was: " + actualException.Message);
        return false;
      }

      this.SetIssue(result.Item1);
      // The issue returned by the server now has an Id, so this reload switches the view to edit
      // mode and shows the created date, slug and tabs.
      this.InitializeUi();
      return true;
    }

    /// <summary>
    ///   Event to fire if the dialog should be confirmed (OK button).
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void IssueDialogConfirmOk_Click(object sender, RoutedEventArgs e)
    {
      if (!this.ValidateInput())
      {
        return;
      }

      // Create a new Issue.
      if (this.IsNewIssue())
      {
        // Creating does not set DialogResult, so the dialog stays open after a successful create.
        // CreateIssueInMorph reloads the UI with the returned issue, which now has an Id, so a
        // second OK goes down the update path.
        await this.CreateIssueInMorph();
        return;
      }

      // The dialog closes with a true result only after the update succeeds. On failure the error
      // has already been shown and the dialog stays open.
      if (await this.UpdateIssueInMorph())
      {
        this.DialogResult = true;
      }
    }

    #endregion
  }
}
