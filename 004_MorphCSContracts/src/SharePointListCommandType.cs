using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SharePointListCommand
    ///</summary>
    public enum SharePointListCommandType
    {
        /// <summary>
        /// Update rows
        /// </summary>
        [Description("Update rows")]
        UpdateRows,

        /// <summary>
        /// Delete rows
        /// </summary>
        [Description("Delete rows")]
        DeleteRows
    }
}
