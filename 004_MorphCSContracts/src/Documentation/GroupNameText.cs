using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation
{
    /// <summary>
    /// Group text.
    /// </summary>
    public class GroupNameText : ParagraphItemBase
    {
        /// <summary>
        /// Initialises instance of <see cref="GroupNameText"/>.
        /// </summary>
        public GroupNameText(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Text as a string.
        /// </summary>
        public override string ToString()
        {
            // Only this item type wraps its text in double quotes when turned into a string,
            // marking it as a quoted group name.
            return StringUtil.InDoubleQuotes(Text);
        }
    }
}
