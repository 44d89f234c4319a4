namespace Morph.CSContracts.Documentation
{
    public partial class ErrorText
    {
        /// <summary>
        /// The message of a batch size that is none of the sizes an export step allows (ExportGoogleSheetsAction).
        /// </summary>
        public const string InvalidBatchSize = "The batch size must be 100, 1000, 10000 or 100000.";

        /// <summary>
        /// Put before a parameter's name where a step's description names its target file by a parameter.
        /// </summary>
        public const string TextFile = "text file ";
    }
}
