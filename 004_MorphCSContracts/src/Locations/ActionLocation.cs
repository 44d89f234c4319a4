using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Locations
{
    /// <summary>
    /// An action: its module, its table and its position (from 1) among the table's actions. The names are taken
    /// when the location is made, so a later rename does not change it. It stands beside ModuleLocation, not below it:
    /// the error views test a location for ModuleLocation first and take the table and position only from an ActionLocation.
    /// </summary>
    public class ActionLocation : NavigableLocation
    {
        public ActionLocation(ActionBase action)
            : base(action?.Project?.FilePath)
        {
            ModuleName = action?.Module?.Name ?? string.Empty;
            Action = action;
            TableName = action?.Table?.Name ?? string.Empty;
            ActionNumber = action?.Table != null ? action.Table.Actions.IndexOf(action) + 1 : 0;
        }

        public ActionBase Action { get; }

        public string ModuleName { get; }

        public Module FindModule(Project project) => project?.Modules?.FindModule(ModuleName);

        public string TableName { get; }

        public int ActionNumber { get; }

        /// <summary>
        /// The action's index in its table (ActionNumber counts from one); -1 when the location names no table.
        /// </summary>
        public int Position => ActionNumber - 1;

        /// <summary>
        /// The action at this location in the given project (the module and table of these names, the action at
        /// Position); null when the project has no such action.
        /// </summary>
        public ActionBase FindAction(Project project)
        {
            var table = FindModule(project)?.FindTableByName(TableName);
            return table != null && Position >= 0 && Position < table.Actions.Count ? table.Actions[Position] : null;
        }

        public override string Description
        {
            get
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    return "module " + ModuleName;
                }
                return "module " + ModuleName + ", table " + TableName + ", action " + ActionNumber;
            }
        }
    }
}
