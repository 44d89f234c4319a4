/*
 * Both directions re-key the object in its view's AnalysisObjects under the target name, then set
 * Name, then refresh the display. In analysis mode the tab title is updated only when the object's
 * table is the maximized one; otherwise the work area navigates to that table and the object.
 */
using Morph.CSContracts.Analysis;

/// <summary>
/// Undoable rename of an analysis object; Undo applies oldName and Restore applies newName.
/// </summary>
internal sealed class ObjectRenamedNotice : WorkAreaAction
{
	private readonly AnalysisObject analysisObject;

	private readonly string oldName = string.Empty;

	private readonly string newName = string.Empty;

	public ObjectRenamedNotice(AnalysisObject analysisObject, string oldName, string newName)
	{
		this.analysisObject = analysisObject;
		this.oldName = oldName;
		this.newName = newName;
	}

	public override void Undo()
	{
		// ChangeKey receives the object while it still has its previous Name, since Name is
		// assigned only afterwards.
		analysisObject.AnalysisView.AnalysisObjects.ChangeKey(analysisObject, oldName);
		analysisObject.Name = oldName;
		if (GetWorkArea().AnalysisMode)
		{
			if (analysisObject.AnalysisView.Table == GetWorkArea().MaximizedTableControl.Table)
			{
				GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().UpdateTabTitle(analysisObject);
			}
		}
		else
		{
			GetWorkArea().NavigateToTable(analysisObject.AnalysisView.Table, analysisObject);
		}
	}

	public override void Restore()
	{
		analysisObject.AnalysisView.AnalysisObjects.ChangeKey(analysisObject, newName);
		analysisObject.Name = newName;
		if (GetWorkArea().AnalysisMode)
		{
			if (analysisObject.AnalysisView.Table == GetWorkArea().MaximizedTableControl.Table)
			{
				GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().UpdateTabTitle(analysisObject);
			}
		}
		else
		{
			GetWorkArea().NavigateToTable(analysisObject.AnalysisView.Table, analysisObject);
		}
	}

	/// <summary>
	/// Example: renaming "A" to "B" gives
	/// "AnalysisObjectRenameCommandAAnalysisObjectRenameCommandToB".
	/// </summary>
	public override string Description => "AnalysisObjectRenameCommand" + oldName + "AnalysisObjectRenameCommandTo" + newName;

	public override bool IsGrouped()
	{
		return true;
	}
}
