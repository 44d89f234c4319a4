namespace Morph.CSContracts.Documentation
{
    /// <summary>
    /// Contract error in a text.
    /// </summary>
    public partial class ErrorText : ParagraphItemBase
    {
        /// <summary>
        /// Initialises instance of <see cref="ErrorText"/>.
        /// </summary>
        public ErrorText()
            : base()
        {
        }

        /// <summary>
        /// Initialises instance of <see cref="ErrorText"/>.
        /// </summary>
        public ErrorText(string text)
            : base(text)
        {
        }
    }
}
