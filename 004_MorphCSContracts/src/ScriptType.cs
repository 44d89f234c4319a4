using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// ScriptType
    /// </summary>
    public enum ScriptType
    {
        ///<summary>
        /// SQL
        ///</summary>
        [Description("SQL")]
        Sql,

        ///<summary>
        /// JSON
        ///</summary>
        [Description("JSON")]
        Json,

        ///<summary>
        /// Python
        ///</summary>
        [Description("Python")]
        Python
    }
}
