using App.Controls;
using Morph.Scheduler;
using Morph.Engine.RunSession;
using Microsoft.FSharp.Core;

internal sealed class ScriptResultTask
	: RunSessionTabItem
{
	public ScriptResultTask(ScheduledJob new_root,
				TasksRepository<ScheduledJob> repository,
				JobParameterList tasks_profile = null)
		: base(new_root, repository, tasks_profile)
	{}

	/// <summary>
	/// The Python script the job runs (its task definition); null for a job of another kind.
	/// </summary>
	private PythonScriptStep GetScript() => this.GetTaskItem().PythonTaskDefinition;

	/// <summary>
	/// The project is loaded again from the script before each run, and cleared when there is no
	/// script.
	/// </summary>
	protected override void OnBeforeRun()
	{
		if (this.GetScript() != null)
		{
			this.project = this.GetScript().GetProject();
		}
		else
		{
			this.project = null;
		}
	}

	/// <summary>
	/// Returns null without a script, no result when the result table is hidden, and otherwise a
	/// table named after the script.
	/// </summary>
	protected override Morph.Engine.RunSession.RunSessionExpectedResult GetExpectedResult()
	{
		if (this.GetScript() != null)
		{
			if (!this.GetTaskItem().ShowResultTable)
			{
				return RunSessionExpectedResult.NoResult;
			}

			return RunSessionExpectedResult
				.NewTableName(new FSharpOption<string>(this.GetScript().ScriptName));
		}

		return null;
	}

	protected override void InitializeActionButton(IconTextControl button)
	{
		button.Text = Morph.CSContracts.Localization.Localizer.Localize(StringTable.Get(-1182728252));
		button.ToolTip = Morph.CSContracts.Localization.Localizer.Localize(StringTable.Get(-1182728671));
	}

	protected override void OnSessionChanged()
	{
		if (this.GetScript() != null)
		{
			// Opens the script in its editor, as the project tab opens its project in the desktop.
			PathHelper.OpenFile(this.GetScript().ScriptPath);
		}
	}
}
