using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Sql drop/truncate when table doesn't exist action
    ///</summary>
    public enum SqlDropTruncateNoTableAction
    {
        ///<summary>
        /// Fail
        ///</summary>
        [Description("Fail")]
        Fail,
        ///<summary>
        /// Do nothing
        ///</summary>
        [Description("Do nothing")]
        NoAction
    }
}
