using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// ServiceNow export modes
    ///</summary>
    public enum ServiceNowExportMode
    {
        ///<summary>
        /// Add records
        ///</summary>
        [Description("Add records")]
        Add,

        ///<summary>
        /// Add or update
        ///</summary>
        [Description("Add or update records")]
        AddOrUpdate
    }
}
