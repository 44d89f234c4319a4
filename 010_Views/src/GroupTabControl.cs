using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using Serilog;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.FSContracts;
using Morph.Controls.TabControlEx;
using System.Xml.Linq;
using Morph.Workflow.WorkArea;
using Morph.Util;
using Morph.Workflow.Workspace;

/// <summary>
/// The application's tab control holding the Groups.
/// </summary>
internal sealed class GroupTabControl : ReorderableTabControl
{
	//====================================================
	// Fields
	//----------------------------------------------------

	private readonly WorkAreaControl _WorkAreaControl; // link to workarea parent

	// Context Menu
	//---------------
	private ContextMenu _HeaderContextMenu; // context menu for tabitems

	private MenuItem _Menu_Insert; // insert new group--

	private MenuItem _Menu_Rename; // rename group

	private MenuItem _Menu_MoveLeft; // move a group to left
	private MenuItem _Menu_MoveRight; // move a group to right--
	private MenuItem _Menu_Reorder; // reorder all groups

	private MenuItem _Menu_Copy; // copy a group--
	private MenuItem _Menu_Paste; // paste a group--

	private MenuItem _Menu_EditComment; // edit group comment

	private MenuItem _Menu_SelectTab; // select a group via dialog

	private MenuItem _Menu_Remove; // remove a group

	public ShortcutManager Commands = new ShortcutManager();


	//====================================================
	// Constructors and Destructors
	//----------------------------------------------------
	public GroupTabControl(WorkAreaControl waControl)
		: base(true)
	{
		SetPluralName(ResourceStrings.ResolveString(548440667));
		SetSingularName(ResourceStrings.ResolveString(548578105));
		Template = (ControlTemplate)FindResource("TemplateTabControlEx");
		InitHeaderContextMenu();
		InitKeyBoardHandler();

		_WorkAreaControl = waControl; // store workarea link
	}

	//====================================================
	// Stand-alone Methods
	//----------------------------------------------------
	/// <summary>
	/// Gets the morph project.
	/// </summary>
	public Project GetProject()
	{
		return _WorkAreaControl?.Project;
	} // method


	/// <summary>
	/// Gets the morph module.
	/// </summary>
	public Module GetModule()
	{
		return _WorkAreaControl?.Module;
	} // method


	/// <summary>
	/// Gets the group.
	/// </summary>
	public Group GetSelectedGroup()
	{
		return GetSelectedItem()?.GetGroup();
	} // method


	/// <summary>
	/// Selects the tabitem associated with the specified group.
	/// </summary>
	/// <param name="group">The group.</param>
	public void SelectGroup(Group group)
	{
		SelectItem(FindItem(group));
	} // method


	/// <summary>
	/// Gets the selected tabitem as a grouptabitem.
	/// </summary>
	public GroupTabItem GetSelectedItem()
	{
		return GetSelectedTab() as GroupTabItem;
	} // property


	/// <summary>
	/// Selects the tabitem (if not already selected) and brings it into view in the control's scrollviewer.
	/// </summary>
	/// <param name="tabItemToSelect">The tabitem to select.</param>
	public void SelectItem(GroupTabItem tabItemToSelect)
	{
		// if tabitem not already selected
		if (SelectedItem != tabItemToSelect)
		{
			// make tabitem selected
			SelectedItem = tabItemToSelect;
			// scroll to make sure tabitem is visible
			(GetSelectedTab() as FrameworkElement)?.BringIntoView();
		} // if
	} // method


	/// <summary>
	/// Gathers all the grouptabitems together in a list.
	/// </summary>
	public List<GroupTabItem> GetItems()
	{
		return GetTabItems().Cast<GroupTabItem>().ToList();
	} // property


	/// <summary>
	/// Gets a list of all the workspace controls of all the tabitems.
	/// </summary>
	/// <returns>List&lt;WorkspaceControl&gt;.</returns>
	public List<WorkspaceControl> GetWorkspaces()
	{
		return GetItems().Select(gti => gti.GetWorkspace()).ToList();
	} // method


	/// <summary>
	/// Edits the comment of the group in the currently selected tabitem.
	/// </summary>
	public void EditNote()
	{
		// null guard
		if (GetSelectedGroup() is null)
			return;

		// initialize variable
		string comment = GetSelectedGroup().Note;

		// Comment length is limited to 1000 characters by the dialog.
		if (InputDialog.ShowDialog(ref comment, "EditComment", 1000, false, true, null, null, Window.GetWindow(this)))
		{
			// Surrounding whitespace is dropped, so a changed padding alone creates no undo entry.
			comment = comment.Trim();

			if (GetSelectedGroup().Note != comment)
			{
				// add comment modification to undo stack before changing
				UndoRedoManager.Push(new ObjectDescriptionItem(GetSelectedGroup(), GetSelectedGroup().Note, comment));
				// change comment
				GetSelectedGroup().Note = comment;
			}
		}
	} // method


	/// <summary>
	/// Gets the grouptabitem associated with the indicated group.
	/// </summary>
	/// <param name="group">The group.</param>
	public GroupTabItem FindItem(Group group)
	{
		// SingleOrDefault throws if two tabs hold the same group, and gives null when none does.
		return GetItems().SingleOrDefault(ti => ti.GetGroup() == group);
	} // method


	/// <summary>
	/// Selects the next tab, unless the side bar declines to let go of the current one.
	/// </summary>
	public void TryAddGroup()
	{
		if (!CanSelectNext())
			return;

		// A false answer keeps the current tab; null or true lets the move go ahead.
		bool? accepted = _WorkAreaControl.SideBar.CommitPendingChanges(false);
		if (accepted == false)
			return;

		SelectNextTab();
	} // method


	/// <summary>
	/// Selects the previous tab, unless the side bar declines to let go of the current one.
	/// </summary>
	public void TryInsertGroup()
	{
		if (!CanSelectPrevious())
			return;

		bool? accepted = _WorkAreaControl.SideBar.CommitPendingChanges(false);
		if (accepted == false)
			return;

		SelectPreviousTab();
	} // method


	/// <summary>
	/// Keeps the module's selected group in step with the selected tab.
	/// </summary>
	protected override void OnSelectionChanged(SelectionChangedEventArgs e)
	{
		// The module's selected group is updated only when a group and module are present.
		if (GetSelectedGroup() is not null && GetModule() is not null)
			GetModule().SelectedGroup = GetSelectedGroup();

		base.OnSelectionChanged(e);
	} // method


	/// <summary>
	/// Resizes the columns of all workspace tables that use the specified meta column.
	/// </summary>
	/// <param name="metaColumn">The meta column.</param>
	public void ResizeColumnsForMetaColumn(MetaColumn metaColumn)
	{
		foreach (WorkspaceControl workspace in GetWorkspaces())
		{
			foreach (WorkspaceTableControl tableControl in workspace.WorkspaceTableControls)
			{
				if (tableControl.UsesMetaColumn(metaColumn))
					tableControl.ResizeColumn(metaColumn);
			}
		}
	} // method


	protected override void OnNewTabRequested()
	{
		AddNewGroup(-1);
	} // method


	/// <summary>
	/// Adds a new tabitem right after the selected one.
	/// </summary>
	private void InsertGroupAfterSelected()
	{
		if (GetSelectedItem() is not null)
		{
			int index = GetItems().IndexOf(GetSelectedItem());
			AddNewGroup(index + 1);
		}
	} // method


	/// <summary>
	/// Adds a new tabitem.
	/// </summary>
	/// <param name="index">The tab index, or -1 for the end.</param>
	private void AddNewGroup(int index)
	{
		try
		{
			// A running header edit is committed first so its rename is finished before a new
			// group is added.
			CommitEditing();

			bool? accepted = _WorkAreaControl.SideBar.CommitPendingChanges(false);
			if (accepted == false)
				return;

			// create new group
			Group group = new Group(GetModule().GetNewGroupName());
			// create new tabitem
			GroupTabItem tabItem = new GroupTabItem(_WorkAreaControl, group, _HeaderContextMenu);

			// The group enters the module before its tab, matching the order the tab strip shows.
			if (index == -1 || index > GetModule().Groups.Count - 1)
				GetModule().Groups.Add(group);
			else
				GetModule().Groups.Insert(index, group);

			// add tabitem at the requested position
			AddTab(tabItem, index, false);
			// subscribe to tabItem events
			_WorkAreaControl.SubscribeTabItemEvents(tabItem);

			Loggers.Ui.Debug("Insert group " + group.Name + " into module " + group.Module.Name);

			// add to undo stack
			UndoRedoManager.Push(new GroupCommand(group, index));

			// select tab
			SelectedItem = tabItem;
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Adding New Tab:\r\n\r\n");
		} // catch
	} // method


	/// <summary>
	/// Adds the group and its tab at the location (-1: at the end), as the module diagram adds a group.
	/// </summary>
	public void AddPages(Group group, int insertLocation) => InsertGroup(group, insertLocation);

	/// <summary>
	/// Removes the selected group and its tab, as the module diagram removes the selected group.
	/// </summary>
	public void RemoveSelectedTab() => RemoveSelectedGroup();

	/// <summary>
	/// Adds a new group to the collection in a wide open location making sure that it occurs at the location
	/// indicated by the argument.
	/// </summary>
	/// <param name="newgroup">The new group.</param>
	/// <param name="insertLocation">The location, in index units, where the group will be inserted.</param>
	public void InsertGroup(Group newgroup, int insertLocation)
	{
		// An index past the last group, or -1, appends; the tab gets the same index so the two
		// stay aligned.
		if (insertLocation == -1 || insertLocation > GetModule().Groups.Count - 1) // insert to end
		{
			// add group to project group collection
			GetModule().Groups.Add(newgroup);
		}
		else // insert to specified location
		{
			// add group to project group collection
			GetModule().Groups.Insert(insertLocation, newgroup);
		} // if


		// create new tab
		GroupTabItem tabItem = new GroupTabItem(_WorkAreaControl, newgroup, _HeaderContextMenu);
		// add tab at the specified location of the tabcontrol
		AddTab(tabItem, insertLocation, true);
		// subscribe to tabItem events
		_WorkAreaControl.SubscribeTabItemEvents(tabItem);

		GetModule().CallersRequireRecalculation = true;

		// switch out of analysis mode if in it
		_WorkAreaControl.SwitchFromAnalysisMode();
		_WorkAreaControl.AppControl.SwitchFromExtensionsMode();

		// deselect tool window table
		_WorkAreaControl.AppControl.ToolWindowManager.DeselectToolWindowTable();

	    _WorkAreaControl.AppControl.ToolWindowManager.DeselectColumnLists();

		// recalculate refs
		GetModule().Report.ReadReferences(true);

		// update ref report
		_WorkAreaControl.ReportTabControl.Refresh();
	} // method


	/// <summary>
	/// Adds a group tab item collection to the tabcontrol.
	/// This action is typically performed upon deserialization of the Module.
	/// The method assumes that the code will be invoking the method with an empty tabcontrol,
	/// and thus will Not be checking whether there are duplicates to add.
	/// The other assumption is that there will not be checking whether
	/// the number of tabitems exceeds the maximum allowable number of tabs.
	/// It is an unadorned workhorse method.
	/// </summary>
	/// <param name="addedGroups">The groups to add.</param>
	public void LoadGroups(GroupCollection addedGroups)
	{
		// Existing tabs are cleared first, so calling this twice never duplicates tabs.
		ClearTabs();

		foreach (Group grp in addedGroups)
		{
			// create new tab
			GroupTabItem tabItem = new GroupTabItem(_WorkAreaControl, grp, _HeaderContextMenu);
			// add tab to end of tabcontrol
			AddTab(tabItem, -1, true);
			// subscribe to tabItem events
			_WorkAreaControl.SubscribeTabItemEvents(tabItem);
		} // foreach
	} // method


	/// <summary>
	/// Removes the selected group.
	/// </summary>
	public void RemoveSelectedGroup()
	{
		if (!CanRemove)
			return;

		try
		{// remove the selected tab

			bool? accepted = _WorkAreaControl.SideBar.CommitPendingChanges(false);
			if (accepted == false)
				return;

			// get tabitem (note: we need to get the current tabitem because the selected item 
			// property will reset as a result of the action below.)
			GroupTabItem tabItem = GetSelectedItem();

			Group delGroup = tabItem.GetGroup();

			// Confirmation is asked only when the group holds tables.
			if (delGroup.HasTables && !MessageDialogs.ConfirmYesNo(ResourceStrings.ResolveString(548440649), this))
				return;

			LogHelpers.LogGroup(delGroup);

			// add tab removal to undo stack
			UndoRedoManager.Push(new GroupAddAction(delGroup, GetItems().IndexOf(tabItem)));

			RemoveGroup(delGroup);

			if (GetModule().AutoRun)
				RunController.RunOnMainWindowThread();
			else
				_WorkAreaControl.AppControl.ShowStatus(true);
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Remove tab failed.\r\n\r\n");
		} // catch
	} // method



	/// <summary>
	/// Removes the selected tab from the module collection and from the tabcontrol.
	/// </summary>
	/// <param name="delGroup">The group.</param>
	public void RemoveGroup(Group delGroup)
	{
		GroupTabItem tabItem = FindItem(delGroup);
		
		// remove the context menu reference
		tabItem.HeaderContextMenu = null;
		// unsubscribe to tabItem events
		_WorkAreaControl.UnsubscribeTabItemEvents(tabItem);


		// remove group from project group collection
		GetModule().Groups.Remove(delGroup);


		// release all tables of the group
		foreach (Table table in delGroup.Tables)
		{
			// clear references to the table
			TableActions.ClearTableReferences(table);
			// invalidate all actions of the table
			TableActions.InvalidateFrom(table, 0);
		}

		// reset sourcecolumn option and sourcetable for all tables
		MorphUtil.ValidateActionProperties(GetModule());

		GetModule().CallersRequireRecalculation = true;


		// dereference all objects in the tabs
		tabItem.GetWorkspace().Close();

		// remove tab
		RemoveTab(tabItem, true);


		// re-create all connectors
		_WorkAreaControl.CreateConnectors();

		// switch out of analysis mode if in it
		_WorkAreaControl.SwitchFromAnalysisMode();
		_WorkAreaControl.AppControl.SwitchFromExtensionsMode();

		// update pad and tool windows
		_WorkAreaControl.AppControl.ShowStatus(true);
		_WorkAreaControl.AppControl.ToolWindowManager.DeselectToolWindowTable();

	    _WorkAreaControl.AppControl.ToolWindowManager.DeselectColumnLists();

		// recalculate refs
		GetModule().Report.ReadReferences(true);

		// update ref report
		_WorkAreaControl.ReportTabControl.Refresh();
	} // method


	protected override void OnTabItemRenaming(ValueChangingEventArgs e)
	{
		base.OnTabItemRenaming(e);

		try
		{
			Group group = ((GroupTabItem) e.Object).GetGroup();

			RenameGroup(group, e.GetNewValue());

			Loggers.Ui.Debug("Rename group from '{0}' to '{1}' in module {2}", e.GetOldValue(), e.GetNewValue(), GetModule().DisplayName);

			// Undo is recorded only after a successful rename; a throw cancels the edit and pushes
			// nothing.
			UndoRedoManager.Push(new RenameGroupCommand(group, e.GetOldValue(), e.GetNewValue()));
		}
		catch (Exception ex)
		{
			e.Cancel = true;
			Loggers.Ui.Error(ex, "Edit group failed.");
			MessageDialogs.ShowError(ex.Message, this);
		}
	} // method



	/// <summary>
	/// Validates, commits and tracks change in the name of a group.
	/// </summary>
	/// <param name="group">The group.</param>
	/// <param name="newname">The newname.</param>
	/// <exception cref="System.Exception">
	/// Empty names not allowed.
	/// or
	/// Duplicate names not allowed.
	/// </exception>
	public void RenameGroup(Group group, string newname)
	{
        // check for empty name
        if (string.IsNullOrWhiteSpace(newname))
			throw new Exception("Empty names not allowed.");

		// check for a group with the same name
		var existingGroup = GetModule().Groups.FindByKey(newname);

		// Renaming a group to its own name is allowed; only another group with that name is
		// rejected.
		if (existingGroup is not null && existingGroup != group)
			throw new Exception("Duplicate names not allowed.");

		// rename group
		GetModule().Groups.ChangeKey(group, newname);
		// update group property
		group.Name = newname;
		// update tabitem
		FindItem(group).Title = newname;
		// switch out of analysis mode if in it
		_WorkAreaControl.SwitchFromAnalysisMode();
	} // method



	/// <summary>
	/// Moves a tab item to a new location in the tabstrip.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="oldIndex">The old index.</param>
	/// <param name="newIndex">The new index.</param>
	protected override void OnTabItemMoved(TabItemEx item, int oldIndex, int newIndex)
	{
		base.OnTabItemMoved(item, oldIndex, newIndex);

		try
		{
			GroupTabItem item2 = (GroupTabItem) item;

			// log the event
			Loggers.Ui.Debug($"Move '{item2.GetGroup().Name}' tab from index {oldIndex} to index {newIndex} in module {item2.GetGroup().Module.DisplayName}");

			List<string> orderOld = GetModule().Groups.Names.ToList();

			// The tab has already moved in the base call, so only the module collection is moved
			// here, keeping the two in the same order.
			GetModule().Groups.MoveItem(item2.GetGroup(), newIndex);

			List<string> orderNew = GetModule().Groups.Names.ToList();

			// log to the undo stack
			UndoRedoManager.Push(new ModuleSelectionAction(GetModule(), orderOld, orderNew));
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Failed to move tab.\r\n\r\n");
		}
	}


	/// <summary>
	/// Moves a group to the left in the tabcontrol...
	/// </summary>
	public void MoveSelectedLeft()
	{
		try
		{
			GroupTabItem item = (GroupTabItem) GetSelectedTab();

			Loggers.Ui.Debug($"Move group {item.GetGroup().Name} module {item.GetGroup().Module.DisplayName} to left within tabcontrol.");


			// No range check here; at the first tab this gives -1 and any failure goes to the
			// catch handler.
			int newIndex = SelectedIndex - 1;

			List<string> orderOld = GetModule().Groups.Names.ToList();

			MoveGroup(item.GetGroup(), newIndex);

			List<string> orderNew = GetModule().Groups.Names.ToList();

			// log to the undo stack
			UndoRedoManager.Push(new ModuleSelectionAction(GetModule(), orderOld, orderNew));


			SelectItem(item);
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Move tab to left failed.\r\n\r\n");
		}
	}


    /// <summary>
    /// Moves a group to the right in the tabcontrol...
    /// </summary>
    public void MoveSelectedRight()
	{
		try
		{
			GroupTabItem item = (GroupTabItem) GetSelectedTab();

			Loggers.Ui.Debug(
				"Move group {0} module {1}  to right within tabcontrol.", item.GetGroup().Name, item.GetGroup().Module.DisplayName);

			int newIndex = SelectedIndex + 1;

			List<string> orderOld = GetModule().Groups.Names.ToList();

			MoveGroup(item.GetGroup(), newIndex);

			List<string> orderNew = GetModule().Groups.Names.ToList();

			// log to the undo stack
			UndoRedoManager.Push(new ModuleSelectionAction(GetModule(), orderOld, orderNew));


			SelectItem(item);
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Move tab to right failed.\r\n\r\n");
		}
	}



	/// <summary>
	/// Moves a tabitem and its host group to the designated index location in the tab control.
	/// </summary>
	/// <param name="group">The group.</param>
	/// <param name="toIndex">The index.</param>
	public void MoveGroup(Group group, int toIndex)
	{
		// need to move the group in the group tracking collection (not just tab item) because
		// it is used for index-based referencing. Moving the tabitem only is
		// prone to cause problems.
		GetModule().Groups.MoveItem(group, toIndex);

		GroupTabItem tabItem = FindItem(group);

		MoveTab(tabItem, toIndex);

		_WorkAreaControl.SwitchFromAnalysisMode();
	} // method



	/// <summary>
	/// Reorders all the tabs. This method enacts a dialog box allowing reordering of a string collection
	/// representing the tab names. 
	/// </summary>
	private void ReorderTabs()
	{
		// The dialog edits a copy, so cancelling leaves the module order untouched.
		GroupCollection reordered = new GroupCollection(GetModule(), GetModule().Groups);

		if (ListReorderDialog<Group>.ShowDialog(reordered,
			ResourceStrings.ResolveString(548613903), null, ResourceStrings.ResolveString(548440429), null, null, Window.GetWindow(this)))
		{
			// Reorder tabitems, based upon changes in the collection
			if (!reordered.SequenceEqual(GetModule().Groups))
			{
				// we only need to reset the tabitems, rather than reconstruct them entirely
				List<string> orderOld = GetModule().Groups.Names.ToList();
				List<string> orderNew = reordered.Names.ToList();

				Loggers.Ui.Debug("Reorder tabs within tabcontrol activated for module {0}", GetModule().DisplayName);

				// log to the undo stack
				UndoRedoManager.Push(new ModuleSelectionAction(GetModule(), orderOld, orderNew));

				// set group collection property equal to reordered collection
				GetModule().Groups = reordered;
				// call subroutine to reconstruct items
				RestoreGroupOrder(orderNew);
			} // if
		} // if
	} // method


	public void RestoreGroupOrder(List<string> newOrder)
	{
		int i;
		List<GroupTabItem> tabItems = GetItems();
		Dictionary<string, GroupTabItem> initialTabItems = new Dictionary<string, GroupTabItem>();
		// Create dictionary of tabitems
		for (i = 0; i <= tabItems.Count - 1; i++)
		{
			initialTabItems.Add(tabItems[i].GetGroup().Name, tabItems[i]);
		} // for

		GroupTabItem selectedItem = GetSelectedItem();
		// clear tabs
		Items.Clear();
		// The group collection is emptied along with the tabs so both refill in the same order; a
		// rebind midway would otherwise see them out of step.
		GetModule().Groups.Clear();

		// We need to clear the group collection, before we repopulate it, because otherwise
		// the group tabcontrol and the groups may not be in the same order at the time something
		// like a view rebind is triggered
		int j;
		for (j = 0; j <= newOrder.Count - 1; j++)
		{
			// Throws KeyNotFoundException if newOrder names a group with no tab, and the Add above
			// throws if two tabs share a group name.
			Items.Add(initialTabItems[newOrder[j]]);
			//  We also need to add to the module groups collection to populate it, since we
			// Cleared it.
			GetModule().Groups.Add(initialTabItems[newOrder[j]].GetGroup());
		} // for

		// add the 'new' tab
		Items.Add(AddTabItem2);

		SelectItem(selectedItem);
	} // method



	/// <summary>
	/// Copies the group at the selected tabitem to the clipboard
	/// </summary>
	public void CopySelectedGroup()
	{
		if (GetSelectedGroup() is null)
			return;

		try
		{
			// serialize
			XDocument serializeDoc = new XDocument();
			serializeDoc.Add(GetSelectedGroup().Save(ResourceStrings.ResolveString(548578105)));

			// convert serialized document to string
			string docstring = serializeDoc.ToString();

			// copy to clipboard
			ClipboardHelper.Copy(ResourceStrings.ResolveString(548440380), docstring, this);
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Copy group to clipboard failed.\r\n\r\n");
		}
	} // method


	/// <summary>
	/// Determines whether the clipboard has group data.
	/// </summary>
	/// <returns><c>true</c> if the clipboard has group tab data; otherwise, <c>false</c>.</returns>
	public bool CanPasteGroup()
	{
		return Clipboard.ContainsData(ResourceStrings.ResolveString(548440380));
	} // method


	/// <summary>
	/// Pastes the group in the clipboard to the tab control.
	/// </summary>
	/// <returns>Group.</returns>
	public Group PasteGroup(Group destinationGroup)
	{
		// null check for qualification
		if (!CanPasteGroup())
			return null;


		try
		{
			Loggers.Ui.Debug("Paste group from clipboard to tabcontrol after group {0} in module {1}", destinationGroup.Name, destinationGroup.Module.DisplayName);

			// deserialize from clipboard
			XDocument serializedDoc = XDocument.Parse(Clipboard.GetData(ResourceStrings.ResolveString(548440380)).ToString());

			Group copyGroup = new Group();
			copyGroup.Read(serializedDoc.Root);

			// clear position attributes
			copyGroup.Left = null;
			copyGroup.Top = null;
			copyGroup.Width = null;
			copyGroup.Height = null;

			//--------------------------
			// deal with name conflicts
			//--------------------------

			// rename pasted tabitem name if it conflicts with an existing tabitem name
			copyGroup.Name = ContractsUtil.GetUniqueName(copyGroup.Name, GetModule().Groups.Names, false);

			// maintian a dictionary of copied tables and new table names to fix connections.
			Dictionary<string, Table> replaceTableConns = new Dictionary<string, Table>();

			// initialize list of existing table names
			List<string> tableNames2 = GetModule().Tables.Names.ToList();

			// create a table to keep track of oldtablename:newtablename
			foreach (Table table in copyGroup.Tables)
			{
				// rename copied tables to be unique
				string uniqueName = ContractsUtil.GetUniqueName(table.Name, tableNames2, false);

				// add the old name values to the dictionary
				replaceTableConns.Add(table.Name, table);
				// change the key
				if (table.Name != uniqueName)
				{
					// The collection key changes before the Name property, so the keyed lookup and
					// the name never disagree for later tables in this loop.
					copyGroup.Tables.ChangeKey(table, uniqueName);

					// rename table
					table.Name = uniqueName;
				}
				// add table name to list
				tableNames2.Add(uniqueName);
			}

			// change any references to the tables in the connector list
			foreach (Table table in copyGroup.Tables)
			{
				foreach (ActionBase action in table.Actions)
				{
					// if a deriveaction
					if (action is DeriveTableAction derAct)
					{
						// A derive source inside the pasted group maps to its renamed copy by the
						// name stored in the clipboard; otherwise it binds to an existing module
						// table of that name, which may give null.
						if (replaceTableConns.ContainsKey(derAct.SourceTableName))
						{
							derAct.SourceTable = replaceTableConns[derAct.SourceTableName];
						}
						else
						{
							derAct.SourceTable = GetModule().Tables.FindByKey(derAct.SourceTableName);
						}

					}
					else if (action.InputCount == 2)
					{

						// Two-input actions resolve their second table the same way: copied tables
						// first by original name, then module tables.
						if (replaceTableConns.ContainsKey(action.SecondTableName))
						{
							action.SecondTable = replaceTableConns[action.SecondTableName];
						}
						else
						{
							action.SecondTable = GetModule().Tables.FindByKey(action.SecondTableName);
						}
					}

					if (action is IActionWithExternalState extState)
					{
						// A pasted action must not share external state with the action it was
						// copied from.
						extState.ResetStateId();
					}
				}
			}

			// add group. Insert in next position in tabcontrol to the right of the selected tab.
			int newTabLocation = GetModule().Groups.IndexOf(destinationGroup) + 1;
			InsertGroup(copyGroup, newTabLocation);


			foreach (Table table in copyGroup.Tables)
			{
				foreach (ActionBase action in table.Actions)
				{
					// recompute status
					action.ValidateProperties();
				}
			}


			// add to undo stack
			UndoRedoManager.Push(new GroupTitle(copyGroup, newTabLocation));


			// Select pasted tab
			SelectGroup(copyGroup);

			if (GetModule().AutoRun)
				RunController.RunOnMainWindowThread();


			return copyGroup;
		}
		catch (Exception ex)
		{
			Global.HandleException(ex, "Paste group failed.\r\n\r\n");
			return null;
		}
	} // method


	//----------------------------------------------------
	//========================================================
	// #region Header Methods
	//--------------------------------------------------------

	/// <summary>
	/// Initializes the header contextmenu
	/// </summary>
	private void InitHeaderContextMenu()
	{
		// create contextmenu
		_HeaderContextMenu = new ContextMenu();
		_HeaderContextMenu.Opened += _HeaderContextMenu_Opened;
		// Placement is reset on close so the next opening follows the mouse unless a caller sets a
		// target.
		_HeaderContextMenu.Closed += delegate (object sender, RoutedEventArgs e)
		{
			_HeaderContextMenu.PlacementTarget = null;
			_HeaderContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
		};


		// setup menuitems
		//---------------------

		// rename menu
		_Menu_Rename = ControlFactory.CreateMenuItem("Rename", null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_Rename);

		// edit comment menu
		_Menu_EditComment = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548663477), null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_EditComment);

		// separator
		_HeaderContextMenu.Items.Add(new Separator());


		// move tab left menu
		_Menu_MoveLeft = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548663459), null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_MoveLeft);

		// move tab right menu
		_Menu_MoveRight = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548663379), null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_MoveRight);

		// reorder tabs menu
		_Menu_Reorder = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548440222), null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_Reorder);

		// separator
		_HeaderContextMenu.Items.Add(new Separator());


		// select tab menu
		_Menu_SelectTab = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548440198), null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_SelectTab);

		// separator
		_HeaderContextMenu.Items.Add(new Separator());


		// copy menu
		_Menu_Copy = ControlFactory.CreateMenuItem("Copy", null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_Copy);

		// paste menu
		_Menu_Paste = ControlFactory.CreateMenuItem("Paste", null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_Paste);

		// separator
		_HeaderContextMenu.Items.Add(new Separator());


		// insert menu
		_Menu_Insert = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548440241), null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_Insert);

		// remove menu
		_Menu_Remove = ControlFactory.CreateMenuItem("RemoveTab", null, null, null, null);
		_HeaderContextMenu.Items.Add(_Menu_Remove);
	} // method


	/// <summary>
	/// Handles the Opened event of the _HeaderContextMenu control.
	/// </summary>
	private void _HeaderContextMenu_Opened(object sender, RoutedEventArgs e)
	{
		// Enabled states are refreshed each time the menu opens, since clipboard and position
		// change between openings.
		RefreshCommands();
	}


	/// <summary>
	/// Initializes the key board handler.
	/// </summary>
	private void InitKeyBoardHandler()
	{
		Commands.Reset();

		// Rename via keyboard shortcut
		Commands.Register("Rename", _Menu_Rename, null);

		// edit groupcomment via local tab menu shortcut
		Commands.Register("EditComment", _Menu_EditComment, null);

		// move tabitem left via local context menu shortcut
		Commands.Register("MoveLeft", _Menu_MoveLeft, null);

		// move tabitem right via local tab menu shortcut
		Commands.Register("MoveRight", _Menu_MoveRight, null);

		// reorder tabitem via local context menu shortcut
		Commands.Register("ReorderTabs", _Menu_Reorder, null);

		// Copy tab via local context menu shortcut
		Commands.Register("Copy", _Menu_Copy, null);

		// Paste tab via local tab menu shortcut
		Commands.Register("Paste", _Menu_Paste, null);

		// Insert after the selected tab via keyboard shortcut
		Commands.Register("Add", _Menu_Insert, null);

		// Remove tab via context menu shortcut
		Commands.Register("RemoveTab", _Menu_Remove, null);

		// select a tab via dialog
		Commands.Register(ResourceStrings.ResolveString(548663424), _Menu_SelectTab, null);


		// Let the shortcut manager know which element hosts the shortcuts
		Commands.SetHostElement(this);

		// The can-execute handler decides which menu items and shortcuts are enabled.
		Commands.AddDiagramRequestedHandler(new CanExecuteHandler(KeyBoardHandler_KeyBoardCanExecuteRoutedEvent));
		Commands.AddTriggeredHandler(new CommandExecutedHandler(KeyBoardHandler_KeyBoardExecuteRoutedEvent));

		RefreshCommands();
	} // method



	/// <summary>
	/// Updates the enabled state of the commands like insert, rename, remove, etc. for both shortcuts
	/// and menu items.
	/// </summary>
	public void RefreshCommands()
	{
		Commands.RequestAll();
	}


	/// <summary>
	/// Handler for triggering functions upon matching name commands entered into the keyboard handler.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="NamedValueEventArgs"/> instance containing the event data.</param>
	private void KeyBoardHandler_KeyBoardExecuteRoutedEvent(object sender, NamedValueEventArgs e)
	{
		string name = e.GetName();
		if (name is null)
			return;

		switch (name)
		{
			case "Rename":
				StartEditingSelected();
				break;

			case "EditComment":
				// edit comment
				EditNote();
				break;

			case "MoveLeft":
				MoveSelectedLeft();
				break;

			case "MoveRight":
				MoveSelectedRight();
				break;

			case "ReorderTabs":
				// reorder tabs
				ReorderTabs();
				break;

			case "Copy":
				CopySelectedGroup();
				break;

			case "Paste":
				PasteGroup(GetSelectedGroup());
				break;

			case "Add":
				InsertGroupAfterSelected();
				break;

			case "RemoveTab":
				RemoveSelectedGroup();
				break;

			default:
				if (name == ResourceStrings.ResolveString(548663424))
					SelectTabFromDialog();
				break;
		}
	} // method


	private void KeyBoardHandler_KeyBoardCanExecuteRoutedEvent(object sender, StatusEventArgs e)
	{
		string name = e.GetMessage();

		switch (name)
		{
			case "Rename":
				e.SetIsHandled(true);
				break;

			case "EditComment":
				e.SetIsHandled(true);
				break;

			case "MoveLeft":
				e.SetIsHandled(CanMoveLeft);
				break;

			case "MoveRight":
				e.SetIsHandled(CanMoveRight);
				break;

			case "ReorderTabs":
				e.SetIsHandled(CanReorder);
				break;

			case "Copy":
				e.SetIsHandled(true);
				break;

			case "Paste":
				e.SetIsHandled(CanPasteGroup());
				break;

			case "Add":
				e.SetIsHandled(true);
				break;

			case "RemoveTab":
				e.SetIsHandled(CanRemove);
				break;

			default:
				// Unknown command names are enabled by default; the tab-select dialog only when
				// several tabs are visible.
				if (name is not null && name == ResourceStrings.ResolveString(548663424))
					e.SetIsHandled(HasMultipleVisibleTabs());
				else
					e.SetIsHandled(true);
				break;
		}
	} // method




	//--------------------------------------------------------
	// #endregion Header Methods
	//====================================================
} // class 
