using System;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.Workflow.ModuleDiagram;

/// <summary>
/// Draws a connector as two paths: a line on path 0 and an end circle on path 1, both relative to
/// the owning group canvas.
/// </summary>
internal sealed class ConnectionAdorner : ArrowShapeBase
{
	private TableControl _TargetTableControl;
	private Point _BeginPoint;
	private Point _LinePoint;

	/// <summary>
	/// The source table controls of this connection, each with the action it is joined to (if any).
	/// </summary>
	public List<Tuple<TableControl, ActionBase>> Connections = new List<Tuple<TableControl, ActionBase>>();

	/// <summary>
	/// Initializes a new instance of the <see cref="ConnectionAdorner"/> class.
	/// </summary>
	/// <param name="sourceTable">The table control which is the source of the connection.</param>
	/// <param name="targetTable">The target table control of this connection.</param>
	/// <param name="sizeProfile">The size profile used for drawing the connection.</param>
	public ConnectionAdorner(TableControl sourceTable,
						   TableControl targetTable,
						   SizeProfile sizeProfile) :
		base(sourceTable.GroupControl.canvas, sizeProfile, 2)
	{
		// A source with no action makes the connector leave the side of a table rather than an
		// action's top.
		Connections.Add(new Tuple<TableControl, ActionBase>(sourceTable, null));
		SetTargetTableControl(targetTable);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ConnectionAdorner"/> class.
	/// </summary>
	/// <param name="sourceTable">The table control which is the source of the connection.</param>
	/// <param name="sourceAction">The action which is the source of the connection.</param>
	/// <param name="targetTable">The target table control of this connection.</param>
	/// <param name="sizeProfile">The size profile used for drawing the connection.</param>
	public ConnectionAdorner(TableControl sourceTable,
						   ActionBase sourceAction,
						   TableControl targetTable,
						   SizeProfile sizeProfile) :
		base(sourceTable.GroupControl.canvas, sizeProfile, 2)
	{
		Connections.Add(new Tuple<TableControl, ActionBase>(sourceTable, sourceAction));
		SetTargetTableControl(targetTable);
	}

	/// <summary>
	/// Gets the target table control.
	/// </summary>
	public TableControl GetEndTable()
	{
		return _TargetTableControl;
	}

	private void SetTargetTableControl(TableControl tableControl)
	{
		_TargetTableControl = tableControl;
	}

	public Point GetStartPoint()
	{
		return _BeginPoint;
	}

	private void SetBeginPoint(Point point)
	{
		_BeginPoint = point;
	}

	public Point GetEndPoint()
	{
		return _LinePoint;
	}

	private void SetLinePoint(Point point)
	{
		_LinePoint = point;
	}

	/// <summary>
	/// True for an empty list as well, though both constructors always add one entry.
	/// </summary>
	private bool AllSourceTablesHaveAction()
	{
		return Connections.All(x => x.Item2 != null);
	}

	public void AddTableConnection(TableControl tableControl)
	{
		Connections.Add(new Tuple<TableControl, ActionBase>(tableControl, null));
	}

	public void AddActionConnection(TableControl tableControl, ActionBase action)
	{
		Connections.Add(new Tuple<TableControl, ActionBase>(tableControl, action));
	}

	/// <summary>
	/// A single source without an action sends the line out horizontally from the left edge; only
	/// when every source has an action does it drop vertically from the left-most action, drawn
	/// dashed.
	/// </summary>
	public override void Render()
	{
		TableControl sourceTableControl;
		int targetLeft;
		Point point1;
		Point point2;
		Point linePoint;
		if (AllSourceTablesHaveAction() == false)
		{
			sourceTableControl = GetTopMostSourceTableControl();
			int maximumLeft = GetMetrics().GetGap();
			// Vertical middle of the top-most source table, e.g. Top 100 and height 40 give 120.
			int height = (int)sourceTableControl.Top + (int)sourceTableControl.ActualHeight / 2;
			// The half-pixel offset centres the one-unit line on a pixel row so it renders crisp
			// rather than blurred across two rows.
			point1 = new Point(0, height - 0.5);
			point2 = new Point(maximumLeft, point1.Y);
			// The line starts past the circle's centre by the same amount the circle extends, so
			// the stroke begins at the circle edge.
			linePoint = new Point(point1.X + GetMetrics().GetRows(), point1.Y);
			Action = null;
			GetPaths()[0].StrokeDashArray = null;
		}
		else
		{
			// This branch runs only when every source has an action, so the out values are never
			// null here.
			GetLeftMostSourceTableControlAction(out sourceTableControl, out var action);
			int maximumTop = GetMetrics().GetPadding();
			targetLeft = (int)(sourceTableControl.Left + sourceTableControl.GetActionLeft(action));
			point1 = new Point(targetLeft - 0.5, 0);
			point2 = new Point(targetLeft - 0.5, maximumTop);
			linePoint = new Point(point1.X, point1.Y + GetMetrics().GetRows());
			Action = action;
			// The dash array is set only here; the side branch clears it so that line draws solid.
			GetPaths()[0].StrokeDashArray = [2, 2];
		}
		var pathFigure = new PathFigure { StartPoint = linePoint };
		pathFigure.Segments.Add(new LineSegment(point2, true));
		var pathGeometry = new PathGeometry();
		pathGeometry.Figures.Add(pathFigure);
		GetPaths()[0].Data = pathGeometry;
		// The circle is centred on the start point, offset by GetRows on each side and sized
		// GetMaxIndex.
		var ellipseGeometry = new EllipseGeometry(new Rect(point1.X - GetMetrics().GetRows(), point1.Y - GetMetrics().GetRows(), GetMetrics().GetMaxIndex(), GetMetrics().GetMaxIndex()));
		GetPaths()[1].Data = ellipseGeometry;
		GetPaths()[1].Fill = GetSecondaryBrush();
		// Callers read these points after rendering, so they are stale until Render has run.
		SetBeginPoint(point1);
		SetLinePoint(point2);
	}

	/// <summary>
	/// Gets the top most source table control making it possible to
	/// place the line out from this table control without intersecting
	/// other table controls in between.
	/// </summary>
	private TableControl GetTopMostSourceTableControl()
	{
		TableControl result = null;
		int? top = null;
		foreach (Tuple<TableControl, ActionBase> tableControl in Connections)
		{
			int curTop = (int)tableControl.Item1.Top;
			// On equal tops the first entry in Connections wins.
			if (top.HasValue == false
				|| curTop < top.Value)
			{
				top = curTop;
				result = tableControl.Item1;
			}
		}
		return result;
	}

	/// <summary>
	/// Gets the source table control - where the left most
	/// defined action is - together with this action.
	/// </summary>
	private void GetLeftMostSourceTableControlAction(out TableControl tableControl, out ActionBase action)
	{
		tableControl = null;
		action = null;
		double? minLeft = null;
		// Get the left most defined action
		foreach (Tuple<TableControl, ActionBase> action1 in Connections.Where(x => x.Item2 != null))
		{
			double curActionLeft = action1.Item1.Left + action1.Item1.GetActionLeft(action1.Item2);
			// On equal positions the earliest entry in Connections wins.
			if (minLeft.HasValue == false
				|| curActionLeft < minLeft.Value)
			{
				minLeft = curActionLeft;
				tableControl = action1.Item1;
				action = action1.Item2;
			}
		}
	}

	/// <summary>
	/// The action which is the source of the connection - exists only when the line is joined to a specific action.
	/// </summary>
	public ActionBase Action { get; private set; }

	public GroupControl GetGroupControl()
	{
		// The group comes from the first source only, as all sources are expected to share one
		// canvas.
		return CollectionUtil.IsListNullOrEmpty(Connections) ? null : Connections[0].Item1.GroupControl;
	}
}
