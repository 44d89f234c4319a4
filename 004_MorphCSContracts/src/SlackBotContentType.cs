using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Content type
    ///</summary>
    public enum SlackBotContentType
    {
        ///<summary>
        /// Plain Text
        ///</summary>
        [Description("Plain Text")]
        PlainText,
        ///<summary>
        /// Block Kit
        ///</summary>
        [Description("Block Kit")]
        BlockKit
    }
}
