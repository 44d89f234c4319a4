using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// Whether the action brings data in rather than working on the table before it: it takes no input
        /// (InputCount 0), so it can start a table.
        /// </summary>
        public static bool IsImportAction(ActionBase action)
        {
            return action != null && action.InputCount == 0;
        }
    }
}
