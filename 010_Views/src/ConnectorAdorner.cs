/// <summary>
/// Draws a connector that drops vertically onto the top edge of a target table on a workspace
/// canvas. CreateVisuals fills the paths returned by GetPaths() at indices 0, 1 and 2: a dashed
/// line, a down arrow at its lower end, and a collapsed icon for the source table placed above the
/// line. The horizontal position comes from the target table's canvas Left. When the action
/// handle's Tag is an ActionBase, that position is shifted by that action's connector offset. The
/// four collaborators are set once in the constructor and only read afterwards. Selection is
/// supported, and CreateTableControl returns the source table whatever parameter it receives.
/// </summary>
internal sealed class ConnectorAdorner : global::ConnectorSelectorBase {
	private global::Morph.Workflow.Workspace.WorkspaceTableControl sourceTable;

	private global::Morph.Workflow.Workspace.WorkspaceControl workspaceControl;

	private global::Morph.Workflow.Workspace.WorkspaceTableControl targetTable;

	private global::SelectableImageTile actionHandle;

	public ConnectorAdorner(global::Morph.Workflow.Workspace.WorkspaceTableControl sourceTable, global::Morph.Workflow.Workspace.WorkspaceControl workspaceControl, global::Morph.Workflow.Workspace.WorkspaceTableControl targetTable, global::SelectableImageTile actionHandle) : base(3) {
		SetSourceTable(sourceTable);
		SetWorkspaceControl(workspaceControl);
		SetTargetTable(targetTable);
		SetActionHandle(actionHandle);
	}

	public global::Morph.Workflow.Workspace.WorkspaceTableControl GetSourceTable() {
		return sourceTable;
	}

	private void SetSourceTable(global::Morph.Workflow.Workspace.WorkspaceTableControl value) {
		sourceTable = value;
	}

	public global::Morph.Workflow.Workspace.WorkspaceControl GetWorkspaceControl() {
		return workspaceControl;
	}

	private void SetWorkspaceControl(global::Morph.Workflow.Workspace.WorkspaceControl value) {
		workspaceControl = value;
	}

	public global::Morph.Workflow.Workspace.WorkspaceTableControl GetTargetTable() {
		return targetTable;
	}

	private void SetTargetTable(global::Morph.Workflow.Workspace.WorkspaceTableControl value) {
		targetTable = value;
	}

	public global::SelectableImageTile GetActionHandle() {
		return actionHandle;
	}

	private void SetActionHandle(global::SelectableImageTile value) {
		actionHandle = value;
	}

	public override void CreateVisuals() {
		// Canvas.Left is truncated to int before the offset is added.
		int left = (int)global::System.Windows.Controls.Canvas.GetLeft(GetTargetTable());
		global::Morph.CSContracts.Actions.ActionBase actionBase = GetActionHandle().Tag as global::Morph.CSContracts.Actions.ActionBase;
		if (actionBase != null) {
			left += global::ActionConnector.GetConnectorOffset(GetTargetTable(), actionBase);
		}
		// For example, Left 100 and Top 200 with no offset give a start point of (99.5, 175) and
		// an end point of (99.5, 200), so the line is 25 units long and ends exactly at the
		// table's top.
		int top = (int)global::System.Windows.Controls.Canvas.GetTop(GetTargetTable());
		global::System.Windows.Point startPoint = new global::System.Windows.Point(left - 0.5, top - 25);
		global::System.Windows.Point endPoint = new global::System.Windows.Point(startPoint.X, top);
		global::System.Windows.Media.PathFigure pathFigure = new global::System.Windows.Media.PathFigure
		{
			StartPoint = startPoint
		};
		pathFigure.Segments.Add(new global::System.Windows.Media.LineSegment(endPoint, isStroked: true));
		global::System.Windows.Media.PathGeometry lineGeometry = new global::System.Windows.Media.PathGeometry();
		lineGeometry.Figures.Add(pathFigure);
		GetPaths()[0].Data = lineGeometry;
		// The dash pattern 2, 2 makes dashes and gaps of equal length, in multiples of the stroke
		// thickness.
		GetPaths()[0].StrokeDashArray = new global::System.Windows.Media.DoubleCollection
		{
			2.0,
			2.0
		};
		global::System.Windows.Media.PathGeometry arrowGeometry = new global::System.Windows.Media.PathGeometry();
		arrowGeometry.Figures.Add(global::ConnectorSelectorBase.CreateDownArrowFigure(endPoint));
		GetPaths()[1].Data = arrowGeometry;
		// The icon sits 10 units left of the line and 20.5 units above its start; with the numbers
		// above it lands at (89.5, 154.5).
		global::System.Windows.Point markerPosition = new global::System.Windows.Point(startPoint.X - 10.0, startPoint.Y - 20.0 - 0.5);
		ApplyCollapsedIconWithTable(GetPaths()[2], markerPosition, GetSourceTable().Table);
	}

	public override bool SupportsSelection() {
		return true;
	}

	public override global::Morph.Workflow.Workspace.WorkspaceTableControl CreateTableControl(object parameter) {
		return GetSourceTable();
	}
}
