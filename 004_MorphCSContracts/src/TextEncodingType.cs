using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// TextEncoding
    ///</summary>
    public enum TextEncodingType
    {
        /// <summary>
        /// ASCII
        /// </summary>
        [Description("ASCII")]
        ASCII,

        /// <summary>
        /// ANSI
        /// </summary>
        [Description("ANSI (with code page)")]
        ANSI,

        /// <summary>
        /// Unicode
        /// </summary>
        [Description("Unicode")]
        Unicode,

        /// <summary>
        /// Unicode, bigEndian
        /// </summary>
        [Description("Big Endian Unicode")]
        BigEndianUnicode,

        /// <summary>
        /// UTF-32
        /// </summary>
        [Description("UTF-32")]
        UTF32,

        /// <summary>
        /// UTF-7
        /// </summary>
        [Description("UTF-7")]
        UTF7,

        /// <summary>
        /// UTF-8
        /// </summary>
        [Description("UTF-8")]
        UTF8
    }
}
