using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Locations
{
    /// <summary>
    /// An action: its module, its table and its position (from 1) among the table's actions. The names are taken
    /// when the location is made, so a later rename does not change it.
    /// </summary>
    public class ActionLocation : ModuleLocation
    {
        public ActionLocation(ActionBase action)
            : base(action?.Project?.FilePath, action?.Module?.Name)
        {
            Action = action;
            TableName = action?.Table?.Name ?? string.Empty;
            ActionNumber = action?.Table != null ? action.Table.Actions.IndexOf(action) + 1 : 0;
        }

        public ActionBase Action { get; }

        public string TableName { get; }

        public int ActionNumber { get; }

        public override string Description
        {
            get
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    return base.Description;
                }
                return base.Description + ", table " + TableName + ", action " + ActionNumber;
            }
        }
    }
}
