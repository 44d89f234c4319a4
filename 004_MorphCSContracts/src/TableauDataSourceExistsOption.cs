using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Dataset already exists behaviour option
    ///</summary>
    public enum TableauDataSourceExistsOption
    {
        ///<summary>
        /// Overwrite
        ///</summary>
        [Description("Overwrite")]
        Overwrite,

        ///<summary>
        /// Append
        ///</summary>
        [Description("Append")]
        Append,

        /// <summary>
        /// Halt project execution
        /// </summary>
        [Description("Halt project execution")]
        HaltProjectExecution
    }
}
