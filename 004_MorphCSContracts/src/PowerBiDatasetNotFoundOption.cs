using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Power BI refresh error handling enum
    ///</summary>
    public enum PowerBiDatasetNotFoundOption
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
