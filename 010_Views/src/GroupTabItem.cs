/*
 * Wraps one group in a tab item whose content is a workspace control built at construction. The
 * constructor passes the work area and then the group down to that workspace, and setting the
 * group adds each of its tables to the workspace. All tab items share one static summary panel
 * that shows group details on header hover and is hidden on editing, clicking or leaving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Serilog;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Controls.TabControlEx;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;

/// <summary>
/// GroupTabItem class. This is the tabitem control for the project.
/// </summary>
internal sealed class GroupTabItem : TabItemEx
{
	/// <summary>
	/// One panel is shared by every tab item, so hiding it from any tab hides the single visible
	/// summary.
	/// </summary>
	private static GroupSummaryPanel _ToolTipHost = new GroupSummaryPanel() { Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse };

	public GroupTabItem(WorkAreaControl waControl, Group group, ContextMenu tabContextMenu)
		: base()
	{
		// update visual caption
		Title = group.Name;
		// The work area is set before the group so the workspace already has it when SetGroup adds
		// the tables.
		SetWorkArea(waControl);
		SetGroup(group);

		// set context menu
		HeaderContextMenu = tabContextMenu;

		// control template
		Template = (ControlTemplate) FindResource("TemplateGroupTabItem");
	
		// focusable
		Focusable = true;
		FocusVisualStyle = (Style) FindResource("VisualStyleTabItemFocus");

		// setup content area
		Content = GetWorkspace();

		IsAutoToolTipEnabled = false;
	} // constructor


	/// <summary>
	/// Created at field initialisation, so the workspace exists before the constructor body runs
	/// and uses it.
	/// </summary>
	private WorkspaceControl _workspaceControl = new WorkspaceControl();
	public WorkspaceControl GetWorkspace()
	{
		return _workspaceControl;
	}

	private void SetWorkspace(WorkspaceControl value)
	{
		_workspaceControl = value;
	}


	private WorkAreaControl _WorkArea;

	public WorkAreaControl GetWorkArea()
	{
		return _WorkArea;
	}

	public void SetWorkArea(WorkAreaControl value)
	{
		_WorkArea = value;
		// set same value to wspace
		GetWorkspace().WorkArea = _WorkArea;
	}


	private Group _Group;

	public Group GetGroup()
	{
		return _Group;
	}

	/// <summary>
	/// Expects a non-null group, since its Name is read before AddGroup's null check.
	/// </summary>
	public void SetGroup(Group value)
	{
		_Group = value;
		Title = _Group.Name;
		// set same value to wspace
		GetWorkspace().Group = _Group;

		AddGroup();
	}



	private void AddGroup()
	{
		if (GetGroup() is not null)
		{
			// create tables
			foreach (Table table in GetGroup().Tables)
			{
				GetWorkspace().AddTable(table, false);
			}
		}
	} // method


	public static GroupSummaryPanel GetHeaderToolTip()
	{
		return _ToolTipHost;
	}

	public static void SetHeaderToolTip(GroupSummaryPanel value)
	{
		_ToolTipHost = value;
	}




	//-----------------------------
	protected override void OnEditingStarted(EventArgs e)
	{
		GetHeaderToolTip().Hide();
		base.OnEditingStarted(e);
	}

	protected override void OnEditingFinished(EventArgs e)
	{
		GetHeaderToolTip().Hide();
		base.OnEditingFinished(e);
	}

	protected override void OnHeaderMouseLeftButtonDown(MouseButtonEventArgs e)
	{
		GetHeaderToolTip().Hide();
		base.OnHeaderMouseLeftButtonDown(e);
	}

	protected override void OnHeaderMouseEnter(MouseEventArgs e)
	{
		// Skipped while the header is being renamed, so the summary does not cover the edit box.
		if (!IsEditing)
			GetHeaderToolTip().UpdateGroup(GetGroup());

		base.OnHeaderMouseEnter(e);
	}

	protected override void OnHeaderMouseLeave(MouseEventArgs e)
	{
		GetHeaderToolTip().Hide();
		base.OnHeaderMouseLeave(e);
	}
	//-------------------------------


} // class
