using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Sql create table exists action
    ///</summary>
    public enum SqlCreateTableExistsAction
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
        NoAction,
        ///<summary>
        /// Drop
        ///</summary>
        [Description("Delete table")]
        Drop,

        ///<summary>
        /// Truncate
        ///</summary>
        [Description("Delete rows, keep table")]
        Truncate
    }
}
