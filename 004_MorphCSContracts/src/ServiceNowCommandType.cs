using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// ServiceNowCommand
    ///</summary>
    public enum ServiceNowCommandType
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
