using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Separator type
    ///</summary>
    public enum TextSeparatorType
    {
        ///<summary>
        /// Comma
        ///</summary>
        [Description("Comma")]
        Comma,

        ///<summary>
        /// Semicolon
        ///</summary>
        [Description("Semicolon")]
        Semicolon,

        ///<summary>
        /// Tab
        ///</summary>
        [Description("Tab")]
        Tab,

        ///<summary>
        /// Vertical line
        ///</summary>
        [Description("Pipe")]
        Pipe,

        ///<summary>
        /// Tilde character
        ///</summary>
        [Description("Tilde")]
        Tilde,

        /// <summary>
        /// White space
        /// </summary>
        [Description("Space")]
        Space,

        /// <summary>
        /// New line
        /// </summary>
        [Description("Line break")]
        LineBreak,
        /// <summary>
        /// Custom separator
        /// </summary>
        [Description("Custom")]
        Custom,
        /// <summary>
        /// No separator
        /// </summary>
        [Description("No separator")]
        NoSeparator,
        // The separator is detected from the file (a dropped delimited file); as a fixed separator it reads as a comma
        [Description("Automatic")]
        Automatic
    }
}
