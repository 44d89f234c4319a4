using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// SQL Command Type
    ///</summary>
    public enum SqlCommandType
    {
        ///<summary>
        /// Custom command
        ///</summary>
        [Description("Custom command")]
        Custom,

        ///<summary>
        /// Create table
        ///</summary>
        [Description("Create table")]
        Create,

        ///<summary>
        /// Drop table
        ///</summary>
        [Description("Delete table")]
        Drop,

        ///<summary>
        /// Truncate table
        ///</summary>
        [Description("Delete all rows")]
        Truncate,

        ///<summary>
        /// List tables
        ///</summary>
        [Description("List tables")]
        ListTables,

        ///<summary>
        /// List fields of a table
        ///</summary>
        [Description("List table fields")]
        ListFields
    }
}
