using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Workflow.WorkArea;
using Morph.Actions;
using TypifiedExpression = Morph.CSContracts.TypifiedExpression;

namespace Morph.Workflow;

/// <summary>
/// Holds shortcut methods for adding actions
/// </summary>
static class ActionAccelerator
{
	/// <summary>
	/// Gets or sets the work area.
	/// </summary>
	/// <value>The work area.</value>
	public static WorkAreaControl WorkArea { get; set; }

	/// <summary>
	/// Gets the active action.
	/// </summary>
	/// <value>The active action.</value>
	public static ActionBase ActiveAction => WorkArea?.ActiveAction;

	/// <summary>
	/// Gets the selected table.
	/// </summary>
	/// <value>The selected table.</value>
	public static Table SelectedTable => WorkArea?.SelectedTable;

	/// <summary>
	/// Gets the selected table control.
	/// </summary>
	/// <value>The selected table control.</value>
	public static Workspace.WorkspaceTableControl SelectedTableControl => WorkArea?.SelectedTableControl;

	/// <summary>
	/// The action whose scroll offset gets restored after the run completes.
	/// </summary>
	private static ActionBase _savedActiveAction;

	/// <summary>
	/// The table control whose scroll offset gets restored after the run completes.
	/// </summary>
	private static Workspace.WorkspaceTableControl _savedTblCtl;

	/// <summary>
	/// Restores the scroll offset saved before the run.
	/// </summary>
	private static void RestoreActionScrollOffsetsAfterRun()
	{
		// Both fields are set together by Add, so a missing one means no action was added since
		// start-up and there is nothing to restore.
		if (_savedTblCtl == null || _savedActiveAction == null)
		{
			return;
		}

		// The offset is looked up under the action that was active before the add, not the new
		// one, so the view returns to where the user was scrolled.
		if (_savedTblCtl.ActionScrollOffsets.TryGetValue(_savedActiveAction, out var ovs))
		{
			_savedTblCtl.SetScrollOffset(ovs);
		}
	}
	/// <summary>
	/// Handles the RunCompleted event of the runManager control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
	private static void runManager_RunCompleted(object sender, EventArgs e)
	{
		// Restore first, then unsubscribe. Add subscribes again on every call, so each add is
		// matched by this one-shot removal when a run completes.
		RestoreActionScrollOffsetsAfterRun();
		// The handler removes itself so a later unrelated run does not move the scroll position
		// again.
		RunController.RemoveStateChangedHandler(runManager_RunCompleted);
	}

	/// <summary>
	/// Adds an action to the selected module and runs it.
	/// </summary>
	/// <param name="action">The action.</param>
	public static void AddAndRun(ActionBase action)
	{
		// With no selected table there is no table control to add to, so the gesture is ignored.
		if (SelectedTable == null)
		{
			return;
		}

		// Add marks the action as edited and registers the scroll restore before Calculate runs on
		// it.
		Add(action);
		action.Calculate();

		//if auto run is disabled, run the action which is not automatically done when adding the action to the WA/SW
		if (WorkArea.Module.AutoRun == false)
		{
			// With auto run on, adding the action already starts a run, so only the manual case
			// runs it here, and only this single action.
			RunController.RunSingleActionAsync(action);
		}
	}

	/// <summary>
	/// Adds actions to the selected module and runs the module.
	/// </summary>
	/// <param name="actions">The actions.</param>
	public static void AddAndRun(List<ActionBase> actions)
	{
		// With no selected table the whole list is ignored and nothing is added.
		if (SelectedTable == null)
		{
			return;
		}

		Add(actions);
		// Every action is calculated after all of them are added, so each one sees the ones before
		// it in the table.
		actions.ForEach(a => a.Calculate());

		//if auto run is disabled, run the module which is not automatically done when adding the actions to the WA/SW
		if (WorkArea.Module.AutoRun == false)
		{
			// For a batch the whole module is run rather than each action on its own.
			RunController.RunModuleAsync(WorkArea.Module, false);
		}
	}

	/// <summary>
	/// Adds an action to the selected module.
	/// </summary>
	/// <param name="action">The action.</param>
	/// <param name="setIsEdited">if set to <c>true</c> [set is edited].</param>
	public static void Add(ActionBase action, bool setIsEdited = true)
	{
		// Returning here also skips the handler registration, so no scroll restore is left pending
		// for an add that never happened.
		if (SelectedTable == null)
		{
			return;
		}

		//remember which action has focus and where it is scrolled to before adding a new one
		_savedActiveAction = ActiveAction;
		// Both values must be captured before AddActionToTable, which makes the new action the
		// active one.
		_savedTblCtl = SelectedTableControl;

		//register to restore the scroll offset of the previously active action after the run
		RunController.AddStateChangedHandler(runManager_RunCompleted);

		// Shortcuts that only open an empty editor, such as the selection filter, rename or rule
		// shortcuts, pass false here.
		if (setIsEdited)
		{
			action.IsEdited = true;
		}
		
		// The action goes to the selected control, while the list overload passes the control's
		// table instead.
		WorkArea.AddActionToTable(SelectedTableControl, action);
	}

	/// <summary>
	/// Adds actions to the selected module.
	/// </summary>
	/// <param name="actions">The actions.</param>
	/// <param name="setIsEdited">if set to <c>true</c> [set is edited].</param>
	public static void Add(List<ActionBase> actions, bool setIsEdited = true)
	{
		if (SelectedTable == null)
		{
			return;
		}

		//remember which action has focus and where it is scrolled to before adding a new one
		_savedActiveAction = ActiveAction;
		// This is captured before the actions are added, for the same reason as in the
		// single-action overload.
		_savedTblCtl = SelectedTableControl;

		//register to restore the scroll offset of the previously active action after the run
		RunController.AddStateChangedHandler(runManager_RunCompleted);
		
		if (setIsEdited)
		{
			foreach (ActionBase action in actions)
			{
				action.IsEdited = true;
			}
		}

		// Here the table is passed, not the control, unlike the single-action overload.
		WorkArea.AddActionsToTable(SelectedTableControl.Table, actions);
	}

	/// <summary>
	/// Updates an existing action. The current action is added to the Undo stack.
	/// </summary>
	/// <param name="action">The action to be updated.</param>
	/// <param name="propertyChanges">The old and new properties.</param>
	private static void Update(ActionBase action, NamedItemCollection propertyChanges)
	{
		// The log lists only the names of the changed properties, joined with the comma separator
		// resource.
		Loggers.Ui.Debug("Modify action {Step} / {ModuleName}: {Changes}", action.DisplayNameAndLocation, action.Module.DisplayName, StringUtil.JoinStringList(propertyChanges.SelectNames(), Resources.DecimalSeparatorComma));
		// The old and new values are pushed to the undo stack before validation and recalculation,
		// so a change that fails validation can still be undone.
		UndoRedoManager.Push(new NavigationCommand(propertyChanges, null));
		action.ValidateProperties();
		action.Calculate();
		// Actions downstream in the same module read this action's output, so they are invalidated
		// after it is recalculated.
		ModelServices.InvalidateDependentActions(action.Module, action);
		// Modules that call this one must recalculate too, because its result has changed.
		action.Module.CallersRequireRecalculation = true;
		if (action.Module.AutoRun)
		{
			// With auto run on, the whole run happens on the main window thread. Otherwise only
			// this action is run.
			RunController.RunOnMainWindowThread();
		}
		else
		{
			RunController.RunSingleActionAsync(action);
		}

		// This keeps the edited action selected in the work area after the update.
		WorkArea.IsActiveActionSelected = true;
	}

	/// <summary>
	/// Inserts a new AddColumnsAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">New column names.</param>
	public static void AddAddColumnsAction(List<string> columnNames)
	{
		// A null or empty list adds nothing. The code below also relies on at least one name,
		// since it reads the last element.
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		AddColumnsAction action = new AddColumnsAction();

		//split columns at position 0
		List<string> columnNames2 = new List<string>();
		// ActiveAction is used without a null check, so this shortcut needs an active action.
		if (ActiveAction.IsOutputValid)
		{
			//columnNames2 formed searching names of output columns of arrived table
			columnNames2 = ActiveAction.FirstOutput.Dataset.FieldNames.ToList();
		}

		for (int i = 0; i < columnNames.Count; i++)
		{
			string name = string.Empty;
			if (ActiveAction.IsOutputValid)
			{
				// Every new column is based on the name "Column", not on the names passed in. Each
				// result is added to the list, so the next one cannot produce the same name.
				name = MorphUtil.SanitizeColumnName("Column", columnNames2);
				columnNames2.Add(name);
			}

			// A new AddColumnsAction already holds one column, so the first name fills that slot
			// and only the later names are appended.
			if (i == 0)
			{
				action.Columns[0].Name = name;
			}
			else
			{
				action.Columns.Add(new NameExpressionPair(name));
			}
		}

		//if there are any columns in the table, add _after_ the last column so it doesn't interfere with added columns
		string afterColumnName = columnNames[columnNames.Count - 1];
		// If the last passed name is already the final column of the output, the new columns go at
		// the end. Otherwise they go after that name.
		if (ActiveAction.IsOutputValid && ActiveAction.FirstOutput.Dataset.Fields.Length > 0 && ActiveAction.FirstOutput.Dataset.Fields[^1].Name == afterColumnName)
		{
			//what was the last column before added columns, add at end
			action.InsertPosition = new ColumnPositionRule(false) { Position = ColumnPosition.Rightmost };
		}
		else
		{
			//add after inserted columns
			action.InsertPosition = new ColumnPositionRule(false) { Position = ColumnPosition.After, AfterColumnName = afterColumnName };
		}

		AddAndRun(action);
	}

	/// <summary>
	/// Inserts a new AddColumnsAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">New column names.</param>
	/// <param name="insertPosition">The position where to insert the column.</param>
	public static void AddAddColumnsAction(List<string> columnNames, ColumnPositionRule insertPosition)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		AddColumnsAction action = new AddColumnsAction();

		//split columns at position 0
		List<string> columnNames2 = new List<string>();
		if (ActiveAction.IsOutputValid)
		{
			//columnNames2 formed searching names of output columns of arrived table
			columnNames2 = ActiveAction.FirstOutput.Dataset.FieldNames.ToList();
		}

		for (int i = 0; i < columnNames.Count; i++)
		{
			string name = string.Empty;
			if (ActiveAction.IsOutputValid)
			{
				// Here the passed names are the starting point, and they are made unique against
				// the output's fields and the names already produced.
				name = MorphUtil.SanitizeColumnName(columnNames[i], columnNames2);
				columnNames2.Add(name);
			}

			//add expression
			string expr = StringUtil.InBrackets(columnNames[i]);

			if (i == 0)
			{
				action.Columns[0].Name = name;
				action.Columns[0].Expression = new TypifiedExpression(expr, TypifiedExpressionType.Expression);
			}
			else
			{
				action.Columns.Add(new NameExpressionPair(name, expr, TypifiedExpressionType.Expression));
			}
		}

		// The caller's position is used as given. Unlike the overload without a position, nothing
		// is derived from the output.
		action.InsertPosition = insertPosition;
		AddAndRun(action);
	}

	/// <summary>
	/// Adds a column to the active Add Columns action and focuses on the Expression field.
	/// </summary>
	/// <param name="columnName">Name of column which shoul be already added in preview.</param>
	/// <param name="insertPosition">The position where to insert the column.</param>
	public static void AddAddColumnsAction(string columnName, ColumnPositionRule insertPosition)
	{
		if (string.IsNullOrEmpty(columnName))
		{
			return;
		}

		// This adds one empty-expression column without running, so the user can type the
		// expression first.
		AddColumnsAction action = new AddColumnsAction();

		//split columns at position 0
		List<string> columnNames2 = new List<string>();
		if (ActiveAction.IsOutputValid)
		{
			//columnNames2 formed searching names of output columns of arrived table
			columnNames2 = ActiveAction.FirstOutput.Dataset.FieldNames.ToList();
		}

		string name = string.Empty;
		if (ActiveAction.IsOutputValid)
		{
			// If the output is invalid the name stays empty, but the column is still added.
			name = MorphUtil.SanitizeColumnName(columnName, columnNames2);
			columnNames2.Add(name);
		}

		action.Columns[0].Name = name;
		action.Columns[0].Expression = new TypifiedExpression(string.Empty, TypifiedExpressionType.Expression);
		
		action.InsertPosition = insertPosition;
		// This uses Add rather than AddAndRun, so nothing runs until the user enters an
		// expression.
		Add(action);
	}

	/// <summary>
	/// Inserts a new SelectColumnsAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">New column names.</param>
	public static void AddSelectColumnsAction(List<string> columnNames)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		// Selecting columns is done as a Keep-mode column action holding only the given names.
		KeepRemoveColumnsAction action = new KeepRemoveColumnsAction(KeepRemoveColumnsMode.Keep);
		columnNames.ForEach(action.ColumnNames.Add);
		AddAndRun(action);
	}

	/// <summary>
	/// Adds a SelectionFilter action just after the active one, with a specified column.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	public static void AddSelectionFilterAction(string columnName)
	{
		if (string.IsNullOrEmpty(columnName))
		{
			return;
		}

		// The action is added without a value and is not marked edited, so the user picks the
		// values in its editor.
		Add(new SelectionFilterAction(columnName), false);
	}

	/// <summary>
	/// Adds a SelectionFilter action just after the active one.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="selectedValue">The selected value.</param>
	/// <param name="removeSelectedValues">
	/// <c>true</c> to have the selected cell(s) removed;
	/// <c>false</c> to only have the selected cell(s) kept.
	/// </param>
	public static void AddSelectionFilterAction(string columnName, Cell selectedValue, bool removeSelectedValues = false)
	{
		if (string.IsNullOrEmpty(columnName) || selectedValue == null)
		{
			return;
		}

		// A single cell is wrapped in a set and handled by the set overload.
		AddSelectionFilterAction(columnName, new CellSet(selectedValue), removeSelectedValues);
	}

	/// <summary>
	/// Adds a SelectionFilter action just after the active one.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="selectedValues">The selected values.</param>
	/// <param name="removeSelectedValues">
	/// <c>true</c> to have the selected cell(s) removed;
	/// <c>false</c> to only have the selected cell(s) kept.
	/// </param>
	public static void AddSelectionFilterAction(string columnName, CellSet selectedValues, bool removeSelectedValues)
	{
		if (string.IsNullOrEmpty(columnName) || selectedValues == null)
		{
			return;
		}

		AddAndRun(new SelectionFilterAction
		{
			ColumnName = columnName,
			Values = selectedValues,
			RemoveSelectedValues = removeSelectedValues
		});
	}

	/// <summary>
	/// Adds a SearchFilter action just after the active one.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="searchString">The search string.</param>
	/// <param name="removeMatching">if set to <c>true</c> remove matched rows, otherwise keep matches.</param>
	public static void AddSearchFilterAction(string columnName, string searchString, bool removeMatching)
	{
		// An empty search string is ignored rather than adding a filter that matches everything.
		if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(searchString))
		{
			return;
		}

		AddAndRun(new SearchFilterAction
		{
			ColumnName = columnName,
			SearchString = new TypifiedText(searchString, TypifiedTextType.Text),
			RemoveMatching = removeMatching
		});
	}

	/// <summary>
	/// Adds a comparison filter just after the active action, removing all rows with numeric values
	/// in the specified column that is less or greater than the specified cell's value.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="cell">The cell.</param>
	/// <param name="greater">
	/// <c>true</c> to remove values greater than the cell value,
	/// <c>false</c> to remove values less than the cell value.
	/// </param>
	public static void AddComparisonFilterByNumericCell(string columnName, Cell cell, bool greater)
	{
		// Only numeric cells are handled. Any other cell, or null, adds nothing.
		if (cell == null || !cell.IsNumber)
		{
			return;
		}

		//build the expression text
		string increment = greater ? Resources.GreaterThan : Resources.LessThan;
		Cell.Number v = (Cell.Number)cell;
		// The invariant culture keeps the decimal point fixed whatever the user's locale is.
		string invariantValue = v.Item.ToString(System.Globalization.CultureInfo.InvariantCulture);
		// A negative value is put in parentheses, so a value of -5 is written as "(-5)" after the
		// comparison operator.
		string value = v.Item < 0 ? Resources.ExpressionOpenParentheses + invariantValue + Resources.ExpressionCloseParentheses : invariantValue;

		// The expression also requires the column to be non-empty, so empty cells are removed as
		// well as the values on the compared side.
		string bracketedColumnName = StringUtil.InBrackets(columnName);
		AddExpressionFilterAction($"{bracketedColumnName} != Nothing && {bracketedColumnName} {increment} {value}");
	}

	/// <summary>
	/// Adds an ExpressionFilter action just after the active one.
	/// </summary>
	/// <param name="condition">The condition.</param>
	public static void AddExpressionFilterAction(string condition)
	{
		AddAndRun(new ExpressionFilterAction(condition));
	}

	/// <summary>
	/// Adds a ReplaceColumns action just after the active one.
	/// Drops the action at the first column of the list.
	/// Updates or adds the action if appropriate.
	/// </summary>
	/// <param name="columnNames">Name of the columns.</param>
	/// <param name="expression">The expression.</param>
	public static void AddReplaceColumnsAction(List<string> columnNames, string expression = null)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		NameExpressionPairCollection nepc = new NameExpressionPairCollection();
		// Each column starts with a null expression. The expression is only filled in when a
		// format string is supplied.
		columnNames.ForEach(c => nepc.Add(new NameExpressionPair(c, null)));

		if (!string.IsNullOrEmpty(expression))
		{
			foreach (NameExpressionPair item in nepc)
			{
				// The expression is a format string where {0} is replaced by the column reference
				// for each column.
				item.Expression.Value = string.Format(expression, item.Name.ColumnName());
			}
		}

		// This adds the action without running it.
		Add(new ReplaceColumnsAction(nepc));
	}

	/// <summary>
	/// Adds a Rule action just after the active one, with a specified column.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	public static void AddRuleAction(string columnName)
	{
		if (string.IsNullOrEmpty(columnName))
		{
			return;
		}

		// The rule targets the existing column rather than creating a new one, and it is added
		// without the edited flag.
		Add(new RuleAction { AddReplaceColumn = { ColumnName = columnName, IsNewColumn = false } }, false);
	}

	/// <summary>
	/// Inserts a new RenameColumnsAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">New column names.</param>
	public static void AddRenameColumnsAction(List<string> columnNames)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		// An active rename action is extended only when none of the new names is already one of
		// its Name2 values. Otherwise a separate action is added.
		if (ActiveAction is RenameColumnsAction action)
		{
			//add columns to the active action
			if (!columnNames.Intersect(action.Names.Select(name => name.Name2)).Any())
			{
				//if there is no overlap between new column names and existing names, add the whole list after the existing ones
				NamePairCollection clone = action.Names.Clone();
				// Each appended name has an empty new name, for the user to fill in.
				columnNames.ForEach(c => action.Names.Add(new NamePair(c, string.Empty)));
				
				NamedItemCollection pc = new();
				pc.SetSource(action);
				pc.AddItem(Resources.PropertyChangeDescriptionNames, clone, action.Names);
				
				Update(action, pc);
				return;
			}
		}

		//initiate RenameColumnsAction
		NamePairCollection names = new NamePairCollection();
		columnNames.ForEach(c => names.Add(new NamePair(c, string.Empty)));
		// This is not marked edited, since the new names are still blank.
		Add(new RenameColumnsAction(names), false);
	}

	/// <summary>
	/// Inserts a ReorderColumnsAction to reorder column 1 to be after/before column 2.
	/// Or adds so that subsequently-selected columns are reordered in the specified sequence,
	/// starting after/before column 2.
	/// </summary>
	/// <param name="columnNames1">Name of first column(s).</param>
	/// <param name="columnName2">Name of second column.</param>
	/// <param name="firstColumnPosition">Before/after second column.</param>
	public static void AddReorderColumnsAction(List<string> columnNames1, string columnName2,
		ColumnPosition firstColumnPosition)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames1))
		{
			return;
		}

		// An active reorder action is extended through Update, so the change gets exactly one undo
		// entry.
		if (ActiveAction is ReorderColumnsAction action)
		{
			//add to existing ReorderColumnsAction

			//modify the action when the ColumnPositionRules are modified,
			//this effectively prevents multiple identical Undo items when modifying the active action
			ColumnPositionRuleCollection oldCollection = action.PositionRules.Clone();
			// The rules are built on a separate clone, so oldCollection stays as it was for undo.
			ColumnPositionRuleCollection newCollection = action.PositionRules.Clone();
			AddColumnPositionRules(newCollection, columnNames1, columnName2, firstColumnPosition);

			action.PositionRules = newCollection;

			NamedItemCollection pc = new();
			pc.SetSource(action);
			pc.AddItem(Resources.PropertyChangeDescriptionPositionRules, oldCollection, action.PositionRules);
			Update(action, pc);
		}
		else
		{
			//create a new ReorderColumnsAction
			ColumnPositionRuleCollection collection = new ColumnPositionRuleCollection();
			
			AddColumnPositionRules(collection, columnNames1, columnName2, firstColumnPosition);

			Add(new ReorderColumnsAction(collection));
		}
	}

	private static void AddColumnPositionRules(ColumnPositionRuleCollection rules, List<string> columnNames1, string columnName2, ColumnPosition firstColumnPosition)
	{
		// Only the first column is placed relative to columnName2 with the requested position.
		// Each later column goes after the previous one, so A, B, C before X gives "A before X",
		// "B after A", "C after B".
		for (int i = 0; i <= columnNames1.Count - 1; i++)
		{
			//determine move direction
			ColumnPosition position = i == 0 ? firstColumnPosition : ColumnPosition.After;
			string followingColumn = (i == 0 ? columnName2 : columnNames1[i - 1]);

			//add rule
			rules.Add(new ColumnPositionRule(position, columnNames1[i], followingColumn));
		}
	}

	/// <summary>
	/// Inserts a new SortAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">New column names.</param>
	public static void AddSortAction(List<string> columnNames, SortOrder sortOrder)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		// Every selected column gets the same sort order, and the list order sets sort priority.
		SortColumnCollection collection = new SortColumnCollection();
		columnNames.ForEach(c => collection.Add(new SortColumn(c, sortOrder)));

		AddAndRun(new SortAction(collection));
	}

	/// <summary>
	/// Adds and runs a keep/remove action based on the specified condition.
	/// </summary>
	/// <param name="columnNames">The column names.</param>
	/// <param name="condition">The condition.</param>
	/// <param name="keep"><c>true</c> to Keep everything else, <c>false</c> to Remove everything else.</param>
	/// <exception cref="Exception">The condition is not recognised.</exception>
	private static void AddKeepRemoveAction(List<string> columnNames, string condition, bool keep)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		//create the new action
		string format;
		ActionBase action;
		List<string> columns = new List<string>();
		StringCollection cols = new StringCollection(columnNames);
		// Duplicate and type conditions map to their own actions. Every other condition becomes an
		// expression filter built per column.
		if (condition == Resources.ConditionDuplicate)
		{
			//Create a keep duplicates action
			if (keep)
			{
				// Keeping keeps the duplicates, while removing deduplicates.
				action = new KeepDuplicatesAction(cols);
			}
			else
			{
				action = new DeduplicateAction(cols);
			}
		}
		else if (condition == Resources.ConditionError)
		{
			// RemoveSelectedValues is the opposite of keep, so Keep keeps only the matching type.
			action = new FilterByTypeAction() { ColumnNames = cols, FilterAllColumns = false, FilterError = true, RemoveSelectedValues = !keep };
		}
		else if (condition == Resources.ConditionText)
		{
			action = new FilterByTypeAction() { ColumnNames = cols, FilterAllColumns = false, FilterText = true, RemoveSelectedValues = !keep };
		}
		else if (condition == Resources.ConditionNumber)
		{
			action = new FilterByTypeAction() { ColumnNames = cols, FilterAllColumns = false, FilterNumber = true, RemoveSelectedValues = !keep };
		}
		else
		{
			//build expression filter action
			foreach (string col in columnNames)
			{
				format = string.Empty;
				if (condition == Resources.ConditionIsError)
				{
					format = Resources.ConditionFormatError;
				}
				else if (condition == Resources.ConditionIsText)
				{
					format = Resources.ConditionFormatText;
				}
				else if (condition == Resources.ConditionIsNumber)
				{
					format = Resources.ConditionFormatNumber;
				}
				else if (condition == Resources.ConditionPresent)
				{
					format = Resources.ConditionFormatPresent;
				}
				else if (condition == Resources.ConditionMissing)
				{
					format = Resources.ConditionFormatMissing;
				}
				else if (condition == Resources.ConditionIsDuplicate)
				{
					format = Resources.ConditionFormatDuplicate;
				}
				else if (condition == Resources.ConditionCustom1)
				{
					format = Resources.ConditionFormatCustom1;
				}
				else if (condition == Resources.ConditionCustom2)
				{
					format = Resources.ConditionFormatCustom2;
				}
				else if (condition == Resources.ConditionCustom3)
				{
					format = Resources.ConditionFormatCustom3;
				}
				else if (condition == Resources.ConditionCustom4)
				{
					format = Resources.ConditionFormatCustom4;
				}
				else
				{
					//bad condition
					throw (new Exception(Resources.Morph_ActionAccelerator_UnrecognisedCondition));
				}

				// Each format string takes the column name as {0}, giving one condition per
				// column.
				columns.Add(string.Format(format, col));
			}

			//Create an expression filter action
			if (keep)
			{
				// When keeping, the per-column conditions are joined by the keep operator, one per
				// line.
				action = new ExpressionFilterAction(string.Join(System.Environment.NewLine + Resources.KeepExpressionFilterOperator, columns));
			}
			else
			{
				// When removing, the joined conditions are wrapped with the remove prefix and a
				// closing parenthesis.
				action = new ExpressionFilterAction(Resources.RemoveExpressionFilterOperator + string.Join(System.Environment.NewLine + Resources.RemoveExpressionFilterJoinOperator, columns) + Resources.ExpressionCloseParentheses);
			}
		}

		AddAndRun(action);
	}

	/// <summary>
	/// Adds and runs a keep action based on the specified condition.
	/// </summary>
	/// <param name="columnNames">The column names.</param>
	/// <param name="condition">The condition.</param>
	public static void AddKeepAction(List<string> columnNames, string condition)
	{
		AddKeepRemoveAction(columnNames, condition, true);
	}

	/// <summary>
	/// Adds and runs a remove action based on the specified condition.
	/// </summary>
	/// <param name="columnNames">The column names.</param>
	/// <param name="condition">The condition.</param>
	public static void AddRemoveAction(List<string> columnNames, string condition)
	{
		AddKeepRemoveAction(columnNames, condition, false);
	}

	/// <summary>
	/// Inserts a new RemoveColumns action that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">The column names.</param>
	public static void AddRemoveColumnsAction(List<string> columnNames)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		//expand an existing action, in remove mode, that is active
		if (ActiveAction is KeepRemoveColumnsAction action && action.Mode == KeepRemoveColumnsMode.Remove)
		{
			//add columns to the active action
			StringCollection clone = action.ColumnNames.Clone();
			// The clone was taken before the names were appended, for undo. Names already listed
			// are appended again without a check.
			columnNames.ForEach(action.ColumnNames.Add);

			NamedItemCollection pc = new();
			pc.SetSource(action);
			pc.AddItem(Resources.PropertyChangeDescriptionColumns, clone, action.ColumnNames);
			
			Update(action, pc);
		}
		else
		{
			//replace the active action with one setup for these columns only
			KeepRemoveColumnsAction action2 =
				new KeepRemoveColumnsAction(KeepRemoveColumnsMode.Remove);
			columnNames.ForEach(action2.ColumnNames.Add);

			AddAndRun(action2);
		}
	}

	/// <summary>
	/// Inserts a new AggregateAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">Name of the column.</param>
	/// <param name="aggregation">The aggregation.</param>
	public static void AddAggregateAction(List<string> columnNames, Aggregation aggregation)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		AggregateColumnCollection collection = new AggregateColumnCollection();
		StringCollection invalidColumns = new StringCollection();

		//a single column is added without checking its type
		if (columnNames.Count == 1)
		{
			//do the aggregation anyway, so user will see error
			collection.Add(new AggregateColumn(columnNames[0], aggregation));
			// Concatenate aggregations on a single column are also listed as invalid.
			if (aggregation.IsOneOf(Aggregation.Concatenate))
			{
				invalidColumns.Add(columnNames[0]);
			}
		}
		else
		{
			Microsoft.FSharp.Core.FSharpOption<Field> field;
			foreach (string colName in columnNames)
			{
				//get column type and validate datatype first
				field = ActiveAction.FirstOutput.Dataset.FindField(colName);
				if (field != null && field != Microsoft.FSharp.Core.FSharpOption<Field>.None)
				{
					// Columns that look like text are flagged invalid and left out of the
					// aggregate.
					if (TypeDetector.SuggestColumnType(field.Value) == DataServices.ColumnType.Text)
					{
						invalidColumns.Add(colName);
						continue;
					}

					//add the column to the aggregate, with selected function
					collection.Add(new AggregateColumn(colName, aggregation));
				}
			}
		}

		// Aggregations are only added, not run.
		Add(new AggregateAction(collection, invalidColumns));
	}

	/// <summary>
	/// Inserts a new ConcatenateTextAction that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">Name of the column.</param>
	public static void AddConcatenateTextAction(List<string> columnNames)
	{
		if (CollectionUtil.IsListNullOrEmpty(columnNames))
		{
			return;
		}

		ConcatenateTextColumnCollection collection = new ConcatenateTextColumnCollection();
		foreach (string colName in columnNames)
		{
			collection.Add(new ConcatenateTextColumn(colName));
		}

		Add(new ConcatenateTextAction(collection));
	}

	/// <summary>
	/// Adds a new ConvertDataTypes action that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnNames">Name of the columns.</param>
	/// <param name="conversion">The conversion.</param>
	/// <param name="columnFormat">The number format.</param>
	public static void AddConvertDataTypesAction(List<string> columnNames, DataTypeConversion conversion,
		ColumnFormat columnFormat = ColumnFormat.NoFormat)
	{
		// With no valid output, the conversion formats cannot be detected, so nothing is added.
		if (!ActiveAction.IsOutputValid)
		{
			return;
		}

		// Each conversion is set up with what it reads: a date format, the decimal separator, the
		// number format, or (to fill empty cells) a value the user enters.
		switch (conversion)
		{
			case DataTypeConversion.TextToDate:
				//toDate
				//detect if any dates or times
				Tuple<bool, string> formatDetection = ConvertDataTypes.detectFormats(ActiveAction.FirstOutput.Dataset,
					columnNames, conversion);
				// If a date or time format is detected, it is used and the action is run.
				// Otherwise the user is told, and the action is only added so they can choose a
				// format.
				if (formatDetection.Item1)
				{
					//add and run
					AddAndRun(new ConvertDataTypesAction(columnNames, conversion)
					{
						Format = new TypifiedText(formatDetection.Item2, TypifiedTextType.Text)
					});
				}
				else
				{
					MessageDialogs.ShowInformation(Resources.Morph_ActionAccelerator_NoFormatDetected);
					//just add so the user is prompted for format
					Add(new ConvertDataTypesAction(columnNames, conversion));
				}
				
				break;

			case DataTypeConversion.TextToNumber:
				//toNumber
				DecimalSeparator separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == Resources.DecimalSeparatorComma
					? DecimalSeparator.Comma
					: DecimalSeparator.Period;
				Add(new ConvertDataTypesAction(columnNames, conversion)
				{
					DecimalSeparator = separator
				});
				break;

			case DataTypeConversion.EverythingToText:
				//toText
				AddAndRun(new ConvertDataTypesAction(columnNames, conversion) { NumberFormat = columnFormat });
				break;
			
			// Conversions not listed in this switch add nothing.
			case DataTypeConversion.EmptyToTextOrNumber:
				Add(new ConvertDataTypesAction(columnNames, conversion));
				break;
		}
	}

	/// <summary>
	/// Inserts a TrimTable action that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="rowCount">The row count.</param>
	/// <param name="processBottomRows"><c>true</c> to process rows at the bottom of the table.</param>
	/// <param name="removeRows"><c>true</c> to remove the rows from the table.</param>
	public static void AddTrimTableAction(int rowCount, bool processBottomRows, bool removeRows)
	{
		AddAndRun(new TrimTableAction { RowCount = new TypifiedNumber(rowCount), ProcessBottomRows = processBottomRows, RemoveRows = removeRows });
	}

	/// <summary>
	/// Inserts a TrimByCondition action that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="cell">The cell.</param>
	/// <param name="deleteRowsBelow"><c>true</c> to remove rows below; <c>false</c> to remove rows above.</param>
	public static void AddTrimByConditionAction(string columnName, Cell cell, bool deleteRowsBelow)
	{
		if (string.IsNullOrEmpty(columnName) || cell == null)
		{
			return;
		}

		//build the condition
		string value = string.Empty;
		// This check is always true here, because a null cell returned above.
		if (cell != null)
		{
			if (cell.IsText || cell.IsError)
			{
				// Text and error cells are quoted, and booleans and empty cells use resource
				// literals. Other values are written as their raw content.
				value = StringUtil.InQuotes(cell.Content);
			}
			else if (cell.IsBoolean)
			{
				value = ((Cell.Boolean)cell).Item ? Resources.True : Resources.False;
			}
			else if (cell.IsNothing)
			{
				value = Resources.Empty;
			}
			else
			{
				value = cell.Content;
			}
		}

		AddAndRun(new TrimByConditionAction { Condition = StringUtil.InBrackets(columnName) + Resources.Equals + value, DeleteRowsBelow = deleteRowsBelow });
	}

	/// <summary>
	/// Imports a SQL query in a new or existing table.
	/// If table is null a new table is created.
	/// Optionally creates a table without running.
	/// This is invalid behaviour for WPF version - it will run regardless because it has to set up the overrides.
	/// </summary>
	/// <param name="query">The query.</param>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="output">The output. Optional.</param>
	public static void AddImportSqlAction(Query query, string tableName, Dataset output = null)
	{
		ImportSqlAction action = new ImportSqlAction(query);
		if (output != null)
		{
			action.OverrideOutput = output;
		}
		action.IsEdited = true;
		// The import goes into a new table in the selected workspace rather than the selected
		// table.
		WorkArea.AddTableToSelectedWorkspace(new List<ActionBase> { action }, null, tableName, true, false);
	}

	/// <summary>
	/// Inserts a CleanUp action that replaces the active one, or adds a new one before.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="selectedValue">The selected value.</param>
	/// <param name="removeSelectedValues">
	/// <c>true</c> to have the selected cell(s) removed;
	/// <c>false</c> to only have the selected cell(s) kept.
	/// </param>
	public static void AddCleanUpAction(string columnName, Cell selectedValue, bool removeSelectedValues)
	{
		if (string.IsNullOrEmpty(columnName) || selectedValue == null)
		{
			return;
		}

		AddAndRun(new CleanUpAction
		{
			ColumnName = columnName,
			Values = new CellSet(selectedValue),
			RemoveParticularValues = true,
			RemoveSelectedParticularValues = removeSelectedValues
		});
	}

	/// <summary>
	/// Adds and runs a Filter By Type Action for the column specified.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	/// <param name="filterText">if set to <c>true</c> [filter text].</param>
	/// <param name="filterNumber">if set to <c>true</c> [filter number].</param>
	/// <param name="filterBoolean">if set to <c>true</c> [filter boolean].</param>
	/// <param name="filterError">if set to <c>true</c> [filter error].</param>
	/// <param name="filterEmpty">if set to <c>true</c> [filter empty].</param>
	/// <param name="remove">if set to <c>true</c> [remove]. Else keep</param>
	public static void AddFilterByTypeAction(string columnName, bool filterText, bool filterNumber,
		bool filterBoolean, bool filterError, bool @filterEmpty, bool @remove = false)
	{
		if (string.IsNullOrEmpty(columnName))
		{
			return;
		}

		AddAndRun(new FilterByTypeAction
		{
			ColumnNames = new StringCollection(columnName),
			FilterAllColumns = false,
			FilterText = filterText,
			FilterNumber = filterNumber,
			FilterBoolean = filterBoolean,
			FilterError = filterError,
			FilterEmpty = filterEmpty,
			RemoveSelectedValues = remove
		});
	}

	/// <summary>
	/// Inserts a new Replace action that replaces the active one, or adds a new one before.
	/// The value replaced is the selected cell.
	/// </summary>
	/// <param name="columnName">Name of the column.</param>
	public static void AddReplaceAction(string columnName, Cell cell)
	{
		if (string.IsNullOrEmpty(columnName) || cell == null)
		{
			return;
		}

		// Cancelling the dialog adds nothing.
		if (!CellReplaceDialog.ShowCellReplaceDialog(cell.ToString(), out string newCellValue))
		{
			return;
		}

		// The active replace action is extended only when it targets the same column. Otherwise a
		// new one is added.
		if (ActiveAction is ReplaceAction action && action.ColumnName == columnName)
		{
			//add to the existing action
			bool exists = action.Values.ContainsKey(cell);
			// An identical mapping would add an empty undo entry, so it is skipped.
			if (exists && action.Values[cell] == newCellValue)
			{
				//exact match, no change
				return;
			}

			ReplaceSet clone = action.Values.Clone();
			
			//replace existing value/column pair or add new one
			if(exists)
			{
				action.Values[cell] = newCellValue;
			}
			else
			{
				action.Values.Add(cell, newCellValue);
			}

			NamedItemCollection pc = new NamedItemCollection();
			pc.SetSource(action);
			// The new values are cloned, so later edits to the action do not change the undo
			// record.
			pc.AddItem(Resources.PropertyChangeDescriptionValues, clone, action.Values.Clone());
			// This calculates before Update, which also calculates again.
			action.Calculate();
			Update(action, pc);
		}
		else
		{
			//replace active action
			AddAndRun(new ReplaceAction { ColumnName = columnName, Values = new ReplaceSet(cell, newCellValue) });
		}
	}
}
