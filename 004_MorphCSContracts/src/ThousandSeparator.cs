using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Thousand separator
    ///</summary>
    public enum ThousandSeparator
    {
        ///<summary>
        /// Default
        ///</summary>
        [Description("Default")] Default = 0,

        ///<summary>
        /// Comma
        ///</summary>
        [Description("Comma")] Comma = 1,

        ///<summary>
        /// Point
        ///</summary>
        [Description("Point")] Point = 2,

        ///<summary>
        /// Space
        ///</summary>
        [Description("Space")] Space = 3,

        ///<summary>
        /// No thousand separator
        ///</summary>
        [Description("None")] None = 4,
        [Description("None")] NoSeparator = None // the name another version of the catalog client reads for None
    }
}
