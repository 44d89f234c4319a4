using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Content type
    ///</summary>
    public enum TeamsBotContentType
    {
        ///<summary>
        /// Plain Text
        /// </summary>
        [Description("Plain Text")]
        PlainText,

        /// <summary>
        /// Custom Adaptive Card JSON
        /// </summary>
        [Description("Custom Adaptive Card JSON")]
        AdaptiveCard
    }
}
