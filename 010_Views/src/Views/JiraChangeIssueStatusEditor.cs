using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Jira;
using Morph.DataDrivers.Jira.Dto;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for JiraChangeIssueStatusEditor.xaml
/// </summary>
internal sealed partial class JiraChangeIssueStatusEditor : JiraCommandControl
{
    private JiraDriver jiraDriver;
    private CancellationTokenSource cancellationTokenSource;

    /// <summary>Constructor.</summary>
    /// <param name="command">The command.</param>
    public JiraChangeIssueStatusEditor(JiraCommandChangeIssueStatus command) : base(command)
    {
        InitializeComponent();
        IssueKeyEditor.HideListOption();
        NewStatusIdEditor.HideListOption();
        NewStatusIdEditor.ShowAsyncInputPicker(
                                               Global.GetImageSource(
                                                                     @"user-interface-icon_id3666"),
                                               @"TEMPLATE_ICON_BUTTON_SELECT_BY_ID_TIP",
                                               new Func<string, Task<string>>(GetJiraIssueStatusAsync));
        NewStatusNameEditor.HideListOption();
        NewStatusNameEditor.ShowAsyncInputPicker(
                                                 Global.GetImageSource(
                                                                       @"user-interface-icon_id3666"),
                                                 @"TEMPLATE_ICON_BUTTON_SELECT_BY_NAME_TIP",
                                                 new Func<string, Task<string>>(GetJiraIssueStatusAsync));
    }

    /// <summary>Gets the command object to which the interface is bound.</summary>
    /// <returns>The command object.</returns>
    public JiraCommandChangeIssueStatus GetCommand8() => (JiraCommandChangeIssueStatus)GetCommand();

    /// <summary>Binds the interface to the command.</summary>
    public override void InitializeView()
    {
        // Editors get clones so that edits do not touch the command until ResetState copies the
        // values back.
        IssueKeyOrId_Set(GetCommand8().IssueKeyOrId.Clone());
        NewStatusName_Set(GetCommand8().NewStatusName.Clone());
        NewStatusId_Set(GetCommand8().NewStatusId.Clone());
        UseStatusNameInsteadOfId = GetCommand8().UseStatusNameInsteadOfId;
        // Option 0 is "by name" and option 1 is "by id"; this mapping must match
        // ModeSelectorControl_SelectionChanged and OnLoaded.
        ModeSelectorControl.SelectedOptionIndex = UseStatusNameInsteadOfId ? 0 : 1;
        // Mode visibility and help text depend on the selector index set just above, so they must
        // run after it.
        OnLoaded();
        UpdateHelpText();
        LoadData();
    }

    /// <summary>Gets the command property changes.</summary>
    /// <param name="propertyChanges">The object in which to record the changes.</param>
    public override void SetupBindings(NamedItemCollection propertyChanges)
    {
        // Only fields that differ from the command are recorded, so an unchanged editor produces
        // no entry.
        if (!IssueKeyOrId.Equals(GetCommand8().IssueKeyOrId))
            propertyChanges.AddItem(GetCommand8(),
                                    @"IssueKeyOrId",
                                    GetCommand8()
                                        .IssueKeyOrId,
                                    IssueKeyOrId);
        if (!NewStatusName.Equals(GetCommand8().NewStatusName))
            propertyChanges.AddItem(GetCommand8(),
                                    @"NewStatusName",
                                    GetCommand8()
                                        .NewStatusName,
                                    NewStatusName);
        if (!NewStatusId.Equals(GetCommand8().NewStatusId))
            propertyChanges.AddItem(GetCommand8(),
                                    @"NewStatusId",
                                    GetCommand8()
                                        .NewStatusId,
                                    NewStatusId);
        if (!UseStatusNameInsteadOfId.Equals(GetCommand8().UseStatusNameInsteadOfId))
            propertyChanges.AddItem(GetCommand8(),
                                    @"UseStatusNameInsteadOfId",
                                    GetCommand8()
                                        .UseStatusNameInsteadOfId,
                                    UseStatusNameInsteadOfId);
    }

    /// <summary>Applies the changes to the command.</summary>
    public override void ResetState()
    {
        GetCommand8().IssueKeyOrId = IssueKeyOrId;
        GetCommand8().NewStatusName = NewStatusName;
        GetCommand8().NewStatusId = NewStatusId;
        GetCommand8().UseStatusNameInsteadOfId = UseStatusNameInsteadOfId;
    }

    /// <summary>Update the interface.</summary>
    public override void OnLoaded()
    {
        // Exactly one of the two status editors is visible; the hidden one keeps its value and is
        // still saved.
        WpfUtil.SetVisibility(ModeSelectorControl.SelectedOptionIndex == 0, NewStatusNameEditor);
        WpfUtil.SetVisibility(ModeSelectorControl.SelectedOptionIndex == 1, NewStatusIdEditor);
    }

    /// <summary>Gets the issue status by name or number asynchronously.</summary>
    /// <param name="inputString">The current input.</param>
    /// <returns>The selected issue status.</returns>
    private async Task<string> GetJiraIssueStatusAsync(string inputString)
    {
        // Cancel any status lookup still in flight so only the newest request can finish and open
        // a picker; the replaced source is not disposed.
        cancellationTokenSource?.Cancel();
        cancellationTokenSource = new CancellationTokenSource();
        try
        {
            // If LoadData failed, jiraDriver is null and this call throws NullReferenceException,
            // which the handler below reports as an invalid server setting.
            var statusCollection = await jiraDriver.ListIssueStatuses(cancellationTokenSource.Token);
            if (!CollectionUtil.IsListNullOrEmpty(statusCollection))
            {
                // ShowPicker takes the preselection by ref and writes the chosen status back into
                // the same variable, so it must be an object local.
                object dummy = inputString;
                bool ok = ItemPickerDialog.ShowPicker(statusCollection,
                                                      ref dummy,
                                                      UseStatusNameInsteadOfId ?
                                                          @"BUTTON_SELECT_BY_NAME" :
                                                          @"BUTTON_SELECT_BY_ID",
                                                      @"IMAGE_TEXT_NAME_JIRA_ISSUE_STATUS",
                                                      Window.GetWindow(this));
                if (ok)
                {
                    var status = (JiraIssueStatus)dummy;
                    // Both pickers share this method, so the returned field follows the current
                    // mode rather than which editor opened the picker.
                    return UseStatusNameInsteadOfId ? status.Name : status.Id;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Do nothing here.
        }
        catch (NullReferenceException)
        {
            MessageDialogs.ShowError(@"ERROR_INVALID_SETTING_JIRA_SERVER", this);
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError(@"ERROR_INVALID_SETTING_JIRA_SERVER" + @" " + ex.Message, this);
        }

        // Null means no change: the list was empty, the picker was cancelled, or the lookup
        // failed.
        return null;
    }

    /// <summary>Creates the driver object needed for this command.</summary>
    public override void LoadData()
    {
        try
        {
            // Cleared first so that a failing constructor or factory leaves no driver from an
            // earlier load.
            jiraDriver = null;
            jiraDriver = new JiraDriver(GetConnectorFactory()());
        }
        catch
        {
            jiraDriver = null;
        }
    }

    /// <summary>Gets the issue key or ID.</summary>
    TypifiedText IssueKeyOrId => IssueKeyEditor.TypifiedText;

    /// <summary>Sets the issue key or ID.</summary>
    /// <param name="value">The value to set.</param>
    void IssueKeyOrId_Set(TypifiedText value) => IssueKeyEditor.SetValueWithColumns(value, GetFirstInput());

    /// <summary>Gets the issue status.</summary>
    TypifiedText NewStatusName => NewStatusNameEditor.TypifiedText;

    /// <summary>Sets the new status.</summary>
    /// <param name="value">The value to set.</param>
    void NewStatusName_Set(TypifiedText value) => NewStatusNameEditor.SetValueWithColumns(value, GetFirstInput());

    /// <summary>Gets the new statusId.</summary>
    TypifiedText NewStatusId => NewStatusIdEditor.TypifiedText;

    /// <summary>Sets the new status Id.</summary>
    /// <param name="value">The value to set.</param>
    void NewStatusId_Set(TypifiedText value) => NewStatusIdEditor.SetValueWithColumns(value, GetFirstInput());

    /// <summary>Gets a value representing whether the command should use the status name instead of the status Id.</summary>
    bool UseStatusNameInsteadOfId { get; set; }

    /// <summary>The current selection in the <see cref="ModeSelectorControl"/> has changed.
    /// Remember the Boolean value in <see cref="UseStatusNameInsteadOfId"/> and update the interface of this task.</summary>
    /// <param name="sender">See WPF documentation.</param>
    /// <param name="e">See WPF documentation.</param>
    private void ModeSelectorControl_SelectionChanged(object sender, EventArgs e)
    {
        // Index 0 selects by name, so the picker then returns status names instead of ids.
        UseStatusNameInsteadOfId = ModeSelectorControl.SelectedOptionIndex == 0;
        OnLoaded();
        UpdateHelpText();
    }

    /// <summary>Fill out the help text on the interface.</summary>
    private void UpdateHelpText()
    {
        ModeHint.Text = ModeSelectorControl.SelectedOptionIndex == 0 ? Localizer.Localize(@"MESSAGE_BOX_COMMAND_JIRA_CHANGE_ISSUE_STATUS_BUTTON_SELECT_BY_NAME_HELP_TEXT") : Localizer.Localize(@"MESSAGE_BOX_COMMAND_JIRA_CHANGE_ISSUE_STATUS_BUTTON_SELECT_BY_ID_HELP_TEXT");
    }
}
