namespace Morph.CSContracts.Documentation
{
    /// <summary>
    /// File name.
    /// </summary>
    public class FileNameText : ParagraphItemBase
    {
        /// <summary>
        /// Initialises instance of <see cref="FileNameText"/>.
        /// </summary>
        public FileNameText()
            : base()
        {
        }

        /// <summary>
        /// Initialises instance of <see cref="FileNameText"/>.
        /// </summary>
        public FileNameText(string text)
            : base(text)
        {
        }
    }
}
