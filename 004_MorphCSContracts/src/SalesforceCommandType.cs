using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SalesforceCommand
    ///</summary>
    public enum SalesforceCommandType
    {
        ///<summary>
        /// Update
        ///</summary>
        [Description("Update records")]
        Update,

        ///<summary>
        /// Delete
        ///</summary>
        [Description("Delete records")]
        Delete
    }
}
