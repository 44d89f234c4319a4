/*
 * An editor view for a delete-issue command. InitializeView copies the command's issue key or id
 * and its delete-subtasks flag into the text box and toggle. SetupBindings adds a report entry for
 * each field whose view value differs from the command. ResetState writes the view values back
 * into the command.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

internal sealed partial class JiraDeleteIssueView : JiraCommandControl
{
    public JiraDeleteIssueView(JiraCommandDeleteIssue command)
        : base(command)
    {
        InitializeComponent();

        this.tojrsImprovedTextBoxIssueKeyOrId.HideListOption();
    }

    public JiraCommandDeleteIssue GetCommand13()
    {
        return (JiraCommandDeleteIssue)this.GetCommand();
    }

    public override void InitializeView()
    {
        this.SetIssueKeyOrId(this.GetCommand13().IssueKeyOrId.Clone());
        this.SetDeleteSubTasks(this.GetCommand13().DeleteSubTasks);
        this.OnLoaded();
    }

    public override void SetupBindings(NamedItemCollection report)
    {
        // Each entry gets the command, a resolved label, the command's value and then the view's
        // value. Equal fields add nothing.
        if (!this.GetIssueKeyOrId().Equals(this.GetCommand13().IssueKeyOrId))
            report.AddItem(
                this.GetCommand13(),
                ResourceStrings.ResolveString(548566395),
                this.GetCommand13().IssueKeyOrId,
                this.GetIssueKeyOrId()
            );
        if (this.GetDeleteSubTasks() != this.GetCommand13().DeleteSubTasks)
            report.AddItem(
                this.GetCommand13(),
                ResourceStrings.ResolveString(548555694),
                this.GetCommand13().DeleteSubTasks,
                this.GetDeleteSubTasks()
            );
    }

    public override void ResetState()
    {
        this.GetCommand13().IssueKeyOrId = this.GetIssueKeyOrId();
        this.GetCommand13().DeleteSubTasks = this.GetDeleteSubTasks();
    }

    /// <summary>
    /// Nothing has to be loaded for this view.
    /// </summary>
    public override void LoadData()
    {
    }

    private TypifiedText GetIssueKeyOrId()
    {
        return this.tojrsImprovedTextBoxIssueKeyOrId.TypifiedText;
    }

    private void SetIssueKeyOrId(TypifiedText text)
    {
        this.tojrsImprovedTextBoxIssueKeyOrId.SetValueWithColumns(text, this.GetFirstInput());
    }

    private bool GetDeleteSubTasks()
    {
        // A null IsChecked state is read as false.
        return this.toggleButtonDeleteSubtasks.IsChecked.GetValueOrDefault();
    }

    private void SetDeleteSubTasks(bool value)
    {
        this.toggleButtonDeleteSubtasks.IsChecked = new bool?(value);
    }
}
