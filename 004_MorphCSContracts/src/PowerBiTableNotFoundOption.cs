using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Power BI table not found option
    ///</summary>
    public enum PowerBiTableNotFoundOption
    {
        ///<summary>
        /// Do nothing
        ///</summary>
        [Description("Do nothing")]
        None,

        ///<summary>
        /// Halt project execution
        ///</summary>
        [Description("Halt project execution")]
        HaltProjectExecution
    }
}
