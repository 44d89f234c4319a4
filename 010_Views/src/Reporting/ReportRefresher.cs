using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// The editing operations the module view runs on tables, groups and actions. The table and
    /// action operations are those of TableActions under the names the view uses.
    /// </summary>
    public static class ReportRefresher
    {
        /// <summary>
        /// True when the output of action flows into other: an earlier action of the same table,
        /// or an action that one of the inputs of other or of an action before it comes from.
        /// </summary>
        public static bool IsUpstreamOf(ActionBase action, ActionBase other)
        {
            if (action == null || other == null)
            {
                return false;
            }

            return IsUpstreamOf(action, other, new HashSet<ActionBase>());
        }

        private static bool IsUpstreamOf(ActionBase action, ActionBase other, HashSet<ActionBase> visited)
        {
            if (!visited.Add(other) || other.Table == null)
            {
                return false;
            }

            int otherIndex = other.Table.Actions.IndexOf(other);
            for (int i = 0; i <= otherIndex; i++)
            {
                ActionBase step = other.Table.Actions[i];
                if (step == action && i < otherIndex)
                {
                    return true;
                }

                foreach (ModelMetaDataset input in step.Input)
                {
                    if (input == null || input.Table == other.Table || input.Action == null)
                    {
                        continue;
                    }

                    if (input.Action == action || IsUpstreamOf(action, input.Action, visited))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static string GetNewGroupName(Module module)
        {
            return module.GetNewGroupName();
        }

        /// <summary>
        /// The name itself when no existing name equals it (and no number is asked for), otherwise
        /// the name followed by the first free number: "Name 1", "Name 2", ...
        /// </summary>
        public static string MakeUniqueName(string name, IEnumerable<string> existingNames, bool alwaysAddNumber)
        {
            HashSet<string> names = new HashSet<string>(existingNames);
            if (!alwaysAddNumber && !names.Contains(name))
            {
                return name;
            }

            int number = 1;
            while (names.Contains(name + " " + number))
            {
                number++;
            }
            return name + " " + number;
        }

        public static string MakeUniqueTableName(Module module, string name, bool alwaysAddNumber)
        {
            return MakeUniqueName(name, module.Tables.Select(table => table.Name), alwaysAddNumber);
        }

        /// <summary>
        /// A source action (derive or sandbox) stays the first action of its table.
        /// </summary>
        public static bool IsFixedFirstAction(ActionBase action)
        {
            return TableActions.IsSandboxOrDerive(action);
        }

        public static void AddTableToGroup(Group group, Table table)
        {
            TableActions.AddTable(group, table);
        }

        public static void RemoveTableFromModel(Table table)
        {
            TableActions.RemoveTable(table);
        }

        public static void RenameObject(ModelObject modelObject, string newName)
        {
            if (modelObject is Table table)
            {
                TableActions.RenameTable(table, newName);
            }
            else
            {
                modelObject.Name = newName;
            }
        }

        public static List<Table> GetDerivedTables(Table table)
        {
            return TableActions.GetDerivedTables(table);
        }

        /// <summary>
        /// The actions of other tables that take the table as their second table.
        /// </summary>
        public static List<ActionBase> GetActionsUsingTable(Table table)
        {
            return TableActions.GetActionsReferencingTable(table);
        }

        public static List<ActionBase> GetSecondaryUsers(Table table)
        {
            return TableActions.GetActionsReferencingTable(table);
        }

        public static void InsertAction(Table table, ActionBase action, int index, bool invalidateDependentActions)
        {
            TableActions.InsertAction(table, action, index, invalidateDependentActions);
        }

        public static void InsertActions(Table table, List<ActionBase> actions, int index, bool invalidateDependentActions, bool initializeActionProperties)
        {
            TableActions.InsertActions(table, actions, index, invalidateDependentActions, initializeActionProperties);
        }

        public static void RemoveActions(List<ActionBase> actions, bool invalidateDependentActions)
        {
            TableActions.RemoveActions(actions, invalidateDependentActions);
        }

        public static void MoveActionsLeft(List<ActionBase> actions)
        {
            TableActions.MoveActionsUp(actions);
        }

        public static void MoveActionsRight(List<ActionBase> actions)
        {
            TableActions.MoveActionsDown(actions);
        }

        public static void MoveActions(List<ActionBase> actions, int index)
        {
            TableActions.MoveActions(actions, index);
        }

        public static void MoveActionsToTable(List<ActionBase> actions, Table table, int index)
        {
            TableActions.MoveActionsToTable(actions, table, index);
        }

        public static List<ActionBase> CopyActionsToTable(List<ActionBase> actions, Table table, int index)
        {
            return TableActions.CopyActions(actions, table, index);
        }
    }
}
