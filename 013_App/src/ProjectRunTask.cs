/// <summary>
/// A run tab item that runs a project.
/// </summary>
internal sealed class ProjectRunTask : App.Controls.RunSessionTabItem
{
    /// <summary>
    /// Passes the job, repository and optional parameter list straight to the base tab item; items
    /// defaults to null.
    /// </summary>
    public ProjectRunTask(ScheduledJob job, Morph.Scheduler.TasksRepository<ScheduledJob> repository, JobParameterList items = null) : base(job, repository, items)
    {
    }

    /// <summary>
    /// The project the job runs (its task definition); null for a job of another kind.
    /// </summary>
    private ProjectReference GetProjectSettings() => GetTaskItem().ProjectTaskDefinition;

    /// <summary>
    /// Sets project from the job's project reference, or resets it to null for a job without one,
    /// so a project from an earlier run does not remain.
    /// </summary>
    protected override void OnBeforeRun()
    {
        if (GetProjectSettings() != null)
        {
            project = GetProjectSettings().GetProject();
            return;
        }

        project = null;
    }

    /// <summary>
    /// Picks the expected result. It returns NoResult when ShowResultTable is off. A
    /// ResultTableName of "Sales" gives NewTableName(Some "Sales"), and an empty name gives
    /// NewTableName(None). It returns null when the job has no project.
    /// </summary>
    protected override Morph.Engine.RunSession.RunSessionExpectedResult GetExpectedResult()
    {
        if (GetProjectSettings() != null)
        {
            if (!this.GetTaskItem().ShowResultTable)
            {
                return Morph.Engine.RunSession.RunSessionExpectedResult.NoResult;
            }

            if (!string.IsNullOrEmpty(GetProjectSettings().ResultTableName))
            {
                return Morph.Engine.RunSession.RunSessionExpectedResult.NewTableName(new Microsoft.FSharp.Core.FSharpOption<string>(GetProjectSettings().ResultTableName));
            }

            return Morph.Engine.RunSession.RunSessionExpectedResult.NewTableName(Microsoft.FSharp.Core.FSharpOption<string>.None);
        }

        return null;
    }

    protected override void InitializeActionButton(App.Controls.IconTextControl button)
    {
        // Button text and tooltip are both looked up by key in the localizer.
        button.Text = Morph.CSContracts.Localization.Localizer.Localize("RUN_BUTTON_TEXT_KEY");
        button.ToolTip = Morph.CSContracts.Localization.Localizer.Localize("RUN_BUTTON_TOOLTIP_KEY");
    }

    protected override void OnSessionChanged()
    {
        // Opens the project at the reference's path on each session change; jobs without a project
        // do nothing here.
        if (GetProjectSettings() != null)
        {
            AppState.OpenProject(GetProjectSettings().ProjectPath, null, null);
        }
    }
}
