/*
 * Static operations that edit a module's tables and the ordered action lists inside them, keeping
 * cross-table references and cached outputs consistent. Every edit that changes action order
 * follows the same pattern: mutate the list, re-read or validate the affected actions, then
 * invalidate outputs from the first affected position to the end of the table. After that,
 * dependents in other tables are invalidated through ModelServices, and usually
 * CallersRequireRecalculation is set on the module. Reference helpers find tables and actions
 * pointing at a table so that renames and removals can update or clear those links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.Engine;

public static class TableActions
{
    #region Methods and Functions (Static)

    /// <summary>
    /// Renames the table and updates the actions that reference it
    /// </summary>
    public static void RenameTable(Table table, string newName)
    {
        // A blank or whitespace name is ignored silently, with no exception and no change.
        if (string.IsNullOrWhiteSpace(newName))
            return;

        if (table.Module == null)
            throw new Exception("Table must be part of a module");

        // Finding the same table under the new name is allowed, so renaming a table to its current
        // name passes the check.
        var otherTable = table.Module.FindTableByName(newName);
        if (otherTable != null && otherTable != table)
            throw new Exception("Tables with the same name are not allowed in a module");

        foreach (ActionBase action in table.Module.Actions)
        {
            // Because of the else-if, a derive action whose second table is this table gets only
            // the second-table rename handling, not the source-table one.
            if (action.SecondTable == table)
            {
                action.HandleSecondTableRename(table, newName);
            }
            else if (action is DeriveTableAction deriveTableAction)
            {
                if (deriveTableAction.SourceTable == table)
                {
                    deriveTableAction.HandleSourceTableRename(table, newName);
                }
            }
        }

        // The group's collection key is changed to the new name, and only then is the table's Name
        // assigned.
        table.Group.Tables.ChangeKey(table, newName);
        table.Name = newName;
    }

    public static List<Table> GetSortedTables(Module module)
    {
        // A null module yields null rather than an empty list. Only tables produced by a
        // SandboxAction are included, ordered by name.
        return module?.Tables.Where(table => table.SourceAction is SandboxAction).OrderBy(ss => ss.Name).ToList();
    }

    public static List<Table> GetDependentTables(Table table)
    {
        Table dependedTable = table;
        // Matches tables that have any action whose second input reads from the given table.
        // Unlike GetActionsReferencingTable, the table itself is not excluded.
        return dependedTable.Module.Tables.Where
            (x => x.Actions.Any(y => y.SecondInput != null && y.SecondInput.Table == dependedTable)).ToList();
    }

    public static List<ActionBase> GetActionsReferencingTable(Table table)
    {
        List<ActionBase> dependentActions = new List<ActionBase>();

        foreach (Table t in table.Module.Tables)
        {
            // Actions inside the table itself are skipped, so only references from other tables
            // are collected.
            if (t != table)
            {
                dependentActions.AddRange(new ReadOnlyList<ActionBase>(t.Actions.Where(b => b.SecondInput != null && b.SecondInput.Table == table).ToList()));
            }
        }

        return dependentActions;
    }

    public static List<Table> GetDerivedTables(Table table)
    {
        Table dependedTable = table;
        // A table counts as derived when its source action is a DeriveTableAction whose first
        // input reads from the given table.
        return dependedTable.Module.Tables.Where(x =>                 x.SourceAction != null &&
                x.SourceAction is DeriveTableAction &&
                x.SourceAction.FirstInput != null && x.SourceAction.FirstInput.Table == dependedTable).ToList();
    }

    public static void ClearTableReferences(Table table)
    {
        GetDerivedTables(table).ForEach(
            dependentTable => ((DeriveTableAction)dependentTable.SourceAction).SourceTable = null);

        GetDependentTables(table).ForEach(
            dependentTable =>
            dependentTable.Actions.Where(b => b.SecondTable == table).ToList().ForEach(
                dependentAction => dependentAction.SecondTable = null));

        // if the table is a result table of any module, set the module.ResultTable to None so that the view gets refreshed
        if (table.Module.IsResultTable(table))
        {
            table.Module.ResultTable = FSharpOption<Table>.None;
        }
    }

    public static bool IsImmediatelyBefore(ActionBase action, ActionBase nextAction)
    {
        if (action == null || nextAction == null)
            return false;

        if (action.Table != nextAction.Table)
            return false;

        int index = action.Table.Actions.IndexOf(action);
        int nextIndex = nextAction.Table.Actions.IndexOf(nextAction);
        // The two actions must be adjacent in the same list. For example, positions 2 and 3 give
        // true, while 2 and 4 give false.
        return index == nextIndex - 1;
    }

    public static void AddTable(Group group, Table table)
    {
        group.Tables.Add(table);
        // The whole module is revalidated, because adding a table can make other actions' table
        // references valid again.
        MorphUtil.ValidateActionProperties(group.Module);
    }

    public static void RemoveTable(Table table)
    {
        // The module is captured before the table leaves its group and is used for validation
        // after the removal.
        Module module = table.Module;

        // Invalidate before removing anything else
        InvalidateFrom(table, 0);

        // References in derived and dependent tables are cleared after invalidation and before
        // removal, while the table still belongs to the module.
        ClearTableReferences(table);

        table.Group.Tables.Remove(table);

        // Revalidation runs across the module so that actions whose references were just cleared
        // report their new state.
        MorphUtil.ValidateActionProperties(module);
    }

    public static void InsertAction(Table table, ActionBase action, int index, bool invalidateDependentActions)
    {
        InsertActions(table, new List<ActionBase> { action }, index, invalidateDependentActions, false);
    }

    public static void InsertActions(Table table, List<ActionBase> actions, int index, bool invalidateDependentActions, bool initializeActionProperties)
    {
        // An index of -1 or past the last position appends. For example, with 3 actions, index 3
        // appends, while index 2 inserts before the current last action.
        if (index == -1 || index > table.Actions.Count - 1)
        {
            table.Actions.AddRange(actions);
        }
        else
        {
            table.Actions.InsertRange(index, actions);
        }

        // References are read only after the actions are placed in the table. Optional
        // initialization and then validation follow in that order.
        actions.ForEach(v => v.ReadReferences());

        if (initializeActionProperties)
        {
            actions.ForEach(b => b.InitializeProperties(table));
        }

        actions.ForEach(x => x.ValidateProperties());

        if (invalidateDependentActions)
        {
            // For an append only the new actions are invalidated, since nothing follows them; an
            // insertion invalidates from the first inserted action to the end.
            if (index == -1)
            {
                actions.ForEach(action => action.InvalidateOutput());
                InvalidateDependents(table);
            }
            else
            {
                // InvalidateAction finds the first inserted action by position and invalidates it,
                // every action after it, and the table's dependents.
                InvalidateAction(actions[0]);
            }
        }

        // This flag is set even when invalidateDependentActions is false.
        table.Module.CallersRequireRecalculation = true;
    }

    /// <summary>
    /// Invalidates and deletes the selected nodes for the table
    /// </summary>
    /// <param name="selectedNodes"></param>
    /// <param name="invalidateDependentActions"></param>
    public static void RemoveActions(List<ActionBase> selectedNodes, bool invalidateDependentActions)
    {
        if (CollectionUtil.IsListNullOrEmpty(selectedNodes))
            return;

        // All selected nodes are assumed to belong to the first node's table.
        Table table = selectedNodes[0].Table;

        // any deleted input should unfreeze the table
        if (selectedNodes.Any(b => b is DeriveTableAction || b is SandboxAction))
            table.IsSkipped = false;

        // Invalidation starts at the position of the last selected node. For example, with nodes
        // at 2 and 3 selected, actions from index 3 to the end are invalidated.
        int endIndex = table.Actions.IndexOf(selectedNodes[selectedNodes.Count - 1]);
        if (invalidateDependentActions)
        {
            InvalidateFrom(table, endIndex);
        }

        foreach (ActionBase action in selectedNodes)
        {
            // Removal happens after invalidation, so the index computed above still refers to the
            // current list.
            table.Actions.Remove(action);
        }
    }

    /// <summary>
    /// Moves the selected nodes up one position in the table
    /// </summary>
    /// <param name="selectedNodes"></param>
    public static void MoveActionsUp(List<ActionBase> selectedNodes)
    {
        if (CollectionUtil.IsListNullOrEmpty(selectedNodes))
            return;

        Table table = selectedNodes[0].Table;

        // One slot above the first selected node; at the top there is nowhere to move.
        int currentIndex = table.Actions.IndexOf(selectedNodes[0]) - 1;
        if (currentIndex < 0)
            return;
        // For example, a first selected node at index 4 moves the block so that it starts at index
        // 3.
        MoveActions(selectedNodes, currentIndex);
    }

    /// <summary>
    /// Moves the selected nodes down one position in the table
    /// </summary>
    /// <param name="selectedNodes"></param>
    public static void MoveActionsDown(List<ActionBase> selectedNodes)
    {
        if (CollectionUtil.IsListNullOrEmpty(selectedNodes))
            return;

        Table table = selectedNodes[0].Table;

        // This is the slot after the last selected node. When that node is last in the table, the
        // value equals Count, which MoveActions treats as the end.
        int currentIndex = table.Actions.IndexOf(selectedNodes[selectedNodes.Count - 1]) + 1;
        MoveActions(selectedNodes, currentIndex);
    }

    /// <summary>
    /// Moves the selected nodes to a specific index within their table; an index past the last one denotes the end
    /// </summary>
    /// <param name="selectedNodes"></param>
    /// <param name="newIndex"></param>
    public static void MoveActions(List<ActionBase> selectedNodes, int newIndex)
    {
        if (CollectionUtil.IsListNullOrEmpty(selectedNodes))
            return;

        Table table = selectedNodes[0].Table;
        Module module = table.Module;

        // This is computed from the count before any removal. An index of Count or more appends
        // each node in turn.
        bool endOfTable = newIndex >= table.Actions.Count;
        int sourceIndex = table.Actions.IndexOf(selectedNodes[0]);
        int insertIndex = newIndex;

        // This is true when the target lies before the source, which means the block moves toward
        // the top, and only then is insertIndex advanced.
        bool moveDown = insertIndex < sourceIndex;

        foreach (ActionBase action in selectedNodes)
        {
            table.Actions.Remove(action);
            if (endOfTable)
            {
                table.Actions.Add(action);
            }
            else
            {
                // When the target lies after the source, each removal shifts later items left by
                // one, so reusing the same index puts each node after the previous one. For
                // example, in [X0,A,B,X3,X4] with target 3, the result is [X0,X3,A,B,X4].
                table.Actions.Insert(insertIndex, action);

                if (moveDown)
                {
                    // When moving toward the top, nothing shifts under the target, so the index
                    // advances to keep selection order. For example, in [X0,X1,X2,A,B] with target
                    // 2, the result is [X0,X1,A,B,X2].
                    insertIndex++;
                }
            }
        }

        // Invalidation starts from the action now at the earlier of the original start and the
        // target, which is the first position whose content changed.
        ModelServices.InvalidateDependentActions(module, table.Actions[Math.Min(sourceIndex,newIndex)]);
        table.Module.CallersRequireRecalculation = true;
    }

    /// <summary>
    /// Moves the selected nodes to a specific index of another table, -1 for the end
    /// </summary>
    /// <param name="selectedNodes"></param>
    /// <param name="destinationTable"></param>
    /// <param name="newIndex"></param>
    public static void MoveActionsToTable(List<ActionBase> selectedNodes, Table destinationTable, int newIndex)
    {
        if (CollectionUtil.IsListNullOrEmpty(selectedNodes))
            return;

        Table table = selectedNodes[0].Table;
        // Both this value and the first index are captured before any node is removed from the
        // source table.
        bool allNodesSelected = selectedNodes.Count == table.Actions.Count;
        int firstInvalidateIndex = table.Actions.IndexOf(selectedNodes[0]);
        // The check runs before any list is changed, so a rejected move leaves both tables
        // untouched.
        if (selectedNodes.Any(b => b is DeriveTableAction || b is SandboxAction))
        {
            throw new Exception("Derive table actions can not be moved between tables");
        }

        // Unlike MoveActions, an index equal to Count does not count as the end, but Insert at
        // Count still appends.
        bool endOfTable        = newIndex == -1 || newIndex > destinationTable.Actions.Count;
        int insertIndex        = newIndex;


        foreach (ActionBase action in selectedNodes)
        {
            table.Actions.Remove(action);
            if (endOfTable)
            {
                // -1 or an index past the last one denotes the end of the table
                destinationTable.Actions.Add(action);
            }
            else
            {
                destinationTable.Actions.Insert(insertIndex, action);
                // Advancing the index keeps the moved nodes in their original order in the
                // destination.
                insertIndex++;
            }

            if (action.SecondTable != null)
            {
                // A second-table link is dropped when it would point at the destination itself or
                // form a cycle with it. The name is cleared together with the reference.
                if (destinationTable == action.SecondTable ||
                    MorphUtil.IsTableCyclicallyDependent(destinationTable, action.SecondTable))
                {
                    action.SecondTable = null;
                    action.SecondTableName = string.Empty;
                }
            }
            
            action.ValidateProperties();
        }

        // When every action left the source table, there is nothing left at that position to
        // invalidate.
        if (!allNodesSelected)
        {
            InvalidateFrom(table, firstInvalidateIndex);
        }
        // In the destination, outputs are invalidated from the first moved action onward.
        InvalidateAction(selectedNodes[0]);


        destinationTable.Module.CallersRequireRecalculation = true;
    }

    /// <summary>
    /// Copies the selected nodes to a specific index of a table, -1 for the end
    /// </summary>
    /// <param name="selectedNodes"></param>
    /// <param name="toTable"></param>
    /// <param name="newIndex"></param>
    public static List<ActionBase> CopyActions(List<ActionBase> selectedNodes, Table toTable, int newIndex)
    {
        // An empty or null selection returns an empty list, but the module is still flagged for
        // recalculation.
        List<ActionBase> copies = new List<ActionBase>();
        if (!CollectionUtil.IsListNullOrEmpty(selectedNodes))
        {
            // The check runs before any copy is made, so a rejected paste adds nothing.
            if (selectedNodes.Any(b => b is DeriveTableAction || b is SandboxAction))
            {
                throw new Exception("Copy/Paste is not allowed for this type of action");
            }

            bool endOfTable        = newIndex == -1 || newIndex > toTable.Actions.Count;
            int insertIndex        = newIndex;


            foreach (ActionBase action in selectedNodes)
            {
                ActionBase actionCopy = action.Copy();
                // Each copy is marked as edited as soon as it is created.
                actionCopy.IsEdited = true;
                copies.Add(actionCopy);

                if (endOfTable)
                {
                    // -1 or an index past the last one denotes the end of the table
                    toTable.Actions.Add(actionCopy);
                }
                else
                {
                    toTable.Actions.Insert(insertIndex, actionCopy);
                    insertIndex++;
                }

                // References are read only once the copy sits in the target table, before its
                // second-table link is checked for self-reference or cycles.
                actionCopy.ReadReferences();

                if (actionCopy.SecondTable != null)
                {
                    if (toTable == actionCopy.SecondTable ||
                        MorphUtil.IsTableCyclicallyDependent(toTable, actionCopy.SecondTable))
                    {
                        actionCopy.SecondTable = null;
                        actionCopy.SecondTableName = string.Empty;
                    }
                }
            }

            // Validation waits until all copies are placed, so each copy sees the complete table.
            foreach (ActionBase actionCopy in copies)
            {
                actionCopy.ValidateProperties();
            }

            InvalidateAction(copies[0]);
        }

        toTable.Module.CallersRequireRecalculation = true;

        return copies;
    }

    public static void InvalidateFrom(Table table, int selectedNodeIndex)
    {
        // A start index at or past the end leaves the loop empty, but dependents are still
        // invalidated.
        for (int i = selectedNodeIndex; i <= table.Actions.Count - 1; i++)
        {
            table.Actions[i].InvalidateOutput();
        }

        InvalidateDependents(table);
    }

    public static void InvalidateAction(ActionBase node)
    {
        InvalidateFrom(node.Table, node.Table.Actions.IndexOf(node));
    }

    public static void InvalidateDependents(Table table)
    {
        ModelServices.InvalidateDependentActions(table.Module, table);
    }

    public static void InvalidateAllOutputs(Module module)
    {
        // This covers only the module's own actions and does not invalidate dependents in other
        // tables or modules.
        foreach (ActionBase action in module.Actions)
        {
            action.InvalidateOutput();
        }
    }

    public static void InvalidateOtherModules(Module module)
    {
        // Every other module in the project is told to invalidate actions that depend on this
        // module. The module itself is excluded.
        foreach (Module dependentModule in module.Project.Modules.Except(new SingleItemList<Module>(module)))
        {
            ModelServices.InvalidateDependentActions(dependentModule, module);
        }
    }

    public static bool IsSandboxOrDerive(ActionBase action)
    {
        return action is DeriveTableAction || action is SandboxAction;
    }

    public static List<ParameterBase> GetAddedParameters(ParameterCollection currentState, ParameterCollection newState)
    {
        List<ParameterBase> parameters = new List<ParameterBase>();
        ParameterBase existingParam;
        ParameterComparer comparer = new ParameterComparer(true);

        foreach (ParameterBase param in newState)
        {
            existingParam = currentState.FindByName(param.Name);
            // A parameter counts as added when no parameter in the current state has its name, or
            // when the comparer finds the same-named one different.
            if (existingParam == null || !comparer.Equals(existingParam, param))
            {
                parameters.Add(param);
            }
        }

        return parameters;
    }

    public static List<ParameterBase> GetRemovedParameters(ParameterCollection currentState, ParameterCollection newState)
    {
        List<ParameterBase> parameters = new List<ParameterBase>();

        foreach (ParameterBase param in currentState)
        {
            // Removal is judged by name alone, so a changed parameter is reported by
            // GetAddedParameters and not here.
            if (newState.FindByName(param.Name) == null)
            {
                parameters.Add(param);
            }
        }

        return parameters;
    }

    public static void DeleteStateFile(ActionBase action)
    {
        try
        {
            if (action is IActionWithExternalState actionStateDataHolder)
            {
                // Only actions that implement IActionWithExternalState and have a non-empty path
                // are touched. A missing file is skipped without error.
                if (!string.IsNullOrEmpty(actionStateDataHolder.GetStateDataPath()))
                {
                    FileInfo stateDataFile = new FileInfo(actionStateDataHolder.GetStateDataPath());
                    if (stateDataFile.Exists)
                    {
                        stateDataFile.Delete();
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any failure is rethrown with the action's display name, keeping the original
            // exception as the inner one.
            throw new Exception("Failed to remove action's external data: " + action.DisplayName + " Error:" + e.Message, e);
        }
    }

    #endregion
}
