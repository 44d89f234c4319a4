using System.ComponentModel;
using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// Power BI command
    ///</summary>
    public enum PowerBiCommandType
    {
        ///<summary>
        /// List workspaces
        ///</summary>
        [Description("List workspaces")]
        ListWorkspaces,

        ///<summary>
        /// List datasets
        ///</summary>
        [Description("List datasets")]
        ListDatasets,

        ///<summary>
        /// Refresh dataset
        ///</summary>
        [Description("Refresh dataset")]
        RefreshDataset,

        ///<summary>
        /// Delete all table rows
        ///</summary>
        [Description("Delete all table rows")]
        DeleteRows,

        ///<summary>
        /// List dataflows
        ///</summary>
        [Description("List dataflows")]
        ListDataflows,

        ///<summary>
        /// Refresh dataflow
        ///</summary>
        [Description("Refresh dataflow")]
        RefreshDataflow,

        ///<summary>
        /// Export report to file
        ///</summary>
        [Description("Export report to file")]
        ExportToFile
    }
}
