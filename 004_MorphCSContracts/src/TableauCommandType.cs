/*
 * Lists the Tableau commands; each value's Description attribute holds its display text.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// TableauCommand
    ///</summary>
    public enum TableauCommandType
    {
        /// <summary>
        /// Refresh is declared first, so it is this enum's zero and default value.
        /// </summary>
        [Description("Run extract refresh task")]
        Refresh,

        [Description("Run flow asynchronously")]
        RunFlow,

        [Description("Download workbook view as PDF")]
        DownloadWorkbookView
    }
}
