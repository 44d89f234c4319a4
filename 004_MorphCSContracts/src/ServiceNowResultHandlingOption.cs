using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Result handling
    ///</summary>
    public enum ServiceNowResultHandlingOption
    {
        ///<summary>
        /// Fail
        ///</summary>
        [Description("Fail the action if a row fails to export")]
        Fail,

        ///<summary>
        /// Return rows
        ///</summary>
        [Description("Return a list of rows that failed to export")]
        ReturnFailedRows,

        ///<summary>
        /// Return successful rows
        ///</summary>
        [Description("Return only successful rows")]
        ReturnSuccessfulRows
    }
}
