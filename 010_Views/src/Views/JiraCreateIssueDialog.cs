/*
 * Dialog for editing a Jira create-issue command: its summary, project key, issue type and
 * description boxes are filled from the command, compared back to it to record changes, and
 * written back on reset. The project and issue-type boxes each get a picker that asks a JiraDriver
 * for the available values and lets the user choose one. LoadData builds that driver, and
 * InitializeView calls it last, so a picker used before then finds it null and reports a
 * configuration error. Both pickers share one cancellation source, so opening one cancels any
 * request the other still has pending.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Views
{
    internal sealed partial class JiraCreateIssueDialog : JiraCommandControl
    {
        /// <summary>
        /// Null until LoadData succeeds, and reset to null whenever building a new driver fails.
        /// </summary>
        private Morph.DataDrivers.Jira.JiraDriver jiraDriver;
        private CancellationTokenSource cancellationTokenSource;

        public JiraCreateIssueDialog(Morph.CSContracts.Commands.JiraCommandCreateIssue command) : 
            base(command)
        {
            this.InitializeComponent();
            issueTypeBox.HideListOption();
            // Runs on demand with the box's current text; returns the picked item, or null when
            // the list is empty, the picker is dismissed, or the request fails or is cancelled.
            issueTypeBox.ShowAsyncInputPicker(Morph.Global.GetImageSource("Resources/Icons/JiraIssueTypesIcon.png"), "Load Issue Types", new Func<string, Task<string>>(async issueTypesJson =>
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    List<string> items = await jiraDriver.ListIssueTypesAsync(cancellationTokenSource.Token);
                    
                    if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(items))
                    {
                        // Starts as the current text; ShowPicker can replace it through ref, and
                        // the value is returned only when ShowPicker reports true.
                        object result = issueTypesJson;
                        if (SelectFromItemsWindow.ShowPicker(items, ref result, null, "Jira Issue Types", Window.GetWindow(this)))
                            return result.ToString();
                    }
                }
                catch (OperationCanceledException) {}
                catch (NullReferenceException)
                {
                    MessageDialogs.ShowError("Unable to retrieve values because the Jira driver has not been configured properly.", this);
                }
                catch (Exception ex)
                {
                    MessageDialogs.ShowError("Unable to retrieve Jira issue types. " + ex.Message, this);
                }

                return null;
            }));
            projectKeyBox.HideListOption();
            // Same flow as the issue-type picker, listing projects instead.
            projectKeyBox.ShowAsyncInputPicker(Morph.Global.GetImageSource("Resources/Icons/JiraIssueTypesIcon.png"), "Load Projects", new Func<string, Task<string>>(async projectKeysJson =>
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    List<string> items = await jiraDriver.ListProjectsAsync(cancellationTokenSource.Token);

                    if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(items))
                    {
                        object result = projectKeysJson;
                        if (SelectFromItemsWindow.ShowPicker(items, ref result, null, "Jira Projects", Window.GetWindow(this)))
                            return result.ToString();
                    }
                }
                catch (OperationCanceledException) { }
                catch (NullReferenceException)
                {
                    MessageDialogs.ShowError("Unable to retrieve values because the Jira driver has not been configured properly.", this);
                }
                catch (Exception ex)
                {
                    MessageDialogs.ShowError("Unable to retrieve Jira projects. " + ex.Message, this);
                }

                return null;
            }));
            summaryBox.HideListOption();
        }

        public Morph.CSContracts.Commands.JiraCommandCreateIssue GetCommand2()
        {
            return (Morph.CSContracts.Commands.JiraCommandCreateIssue)GetCommand();
        }

        public override void InitializeView()
        {
            // The boxes receive the results of Clone on the command's values rather than the
            // values themselves; Description is a string and is passed as is.
            SetSummary(GetCommand2().Summary.Clone());
            SetProjectKey(GetCommand2().ProjectKey.Clone());
            SetIssueType(GetCommand2().IssueType.Clone());
            SetDescription(GetCommand2().Description);
            LoadData();
        }

        public override void SetupBindings(NamedItemCollection changes)
        {
            // Records one change per field whose box value differs from the command, with the
            // command's value as old and the box value as new; unchanged fields add nothing.
            if (!GetSummary().Equals(GetCommand2().Summary))
                changes.AddItem(GetCommand2(), "Summary", GetCommand2().Summary, GetSummary());
            if (!GetProjectKey().Equals(GetCommand2().ProjectKey))
                changes.AddItem(GetCommand2(), "ProjectKey", GetCommand2().ProjectKey, GetProjectKey());
            if (!GetIssueType().Equals(GetCommand2().IssueType))
                changes.AddItem(GetCommand2(), "IssueType", GetCommand2().IssueType, GetIssueType());
            if (!GetDescription().Equals(GetCommand2().Description))
                changes.AddItem(GetCommand2(), "Description", GetCommand2().Description, GetDescription());
        }

        public override void ResetState()
        {
            // Copies all four box values onto the command, the opposite direction to
            // InitializeView.
            GetCommand2().Summary = GetSummary();
            GetCommand2().ProjectKey = GetProjectKey();
            GetCommand2().IssueType = GetIssueType();
            GetCommand2().Description = GetDescription();
        }

        public override void LoadData()
        {
            try {
                // Cleared first so that, if building the new driver throws, the previous driver is
                // not left in place.
                jiraDriver = null;
                // GetConnectorFactory returns a factory, which is invoked here to obtain the
                // connector handed to the driver.
                jiraDriver = new Morph.DataDrivers.Jira.JiraDriver(GetConnectorFactory()());
            }
            catch {
                jiraDriver = null;
            }
        }

        private Morph.CSContracts.TypifiedText GetIssueType()
        {
            return issueTypeBox.TypifiedText;
        }

        private void SetIssueType(Morph.CSContracts.TypifiedText typifiedText)
        {
            issueTypeBox.SetValueWithColumns(typifiedText, GetFirstInput());
        }

        private Morph.CSContracts.TypifiedText GetProjectKey()
        {
            return projectKeyBox.TypifiedText;
        }

        private void SetProjectKey(Morph.CSContracts.TypifiedText typifiedText)
        {
            projectKeyBox.SetValueWithColumns(typifiedText, GetFirstInput());
        }

        private Morph.CSContracts.TypifiedText GetSummary()
        {
            return summaryBox.TypifiedText;
        }

        private void SetSummary(Morph.CSContracts.TypifiedText typifiedText)
        {
            summaryBox.SetValueWithColumns(typifiedText, GetFirstInput());
        }

        private string GetDescription()
        {
            return descriptionBox.Text;
        }

        private void SetDescription(string parameterizedText)
        {
            descriptionBox.Text = parameterizedText;
        }
    }
}
