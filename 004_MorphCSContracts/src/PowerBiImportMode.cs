using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// The mode specifying how exactly data rows are imported to Power BI
    ///</summary>
    public enum PowerBiImportMode
    {
        ///<summary>
        /// Automatic table structure detection
        ///</summary>
        [Description("Simple")]
        Simple,

        ///<summary>
        /// Custom DAX query
        ///</summary>
        [Description("Custom DAX query")]
        CustomDax
    }
}
