namespace Morph.CSContracts.Documentation
{
    public partial class ErrorText
    {
        /// <summary>
        /// Put before a parameter's name where a step's description names its target file by a parameter.
        /// </summary>
        public const string TextFile = "text file ";
    }
}
