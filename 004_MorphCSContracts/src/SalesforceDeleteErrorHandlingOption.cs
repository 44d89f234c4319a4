using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Error handling option
    ///</summary>
    public enum SalesforceDeleteErrorHandlingOption
    {
        ///<summary>
        /// Fail whole action
        ///</summary>
        [Description("Fail if a row can't be deleted")]
        Fail,
        ///<summary>
        /// Show warning
        ///</summary>
        [Description("Warn if a row can't be deleted")]
        Warn,

        ///<summary>
        /// Return rows that failed to be deleted
        ///</summary>
        [Description("Return rows that failed to be deleted")]
        ReturnRows,
    }
}
