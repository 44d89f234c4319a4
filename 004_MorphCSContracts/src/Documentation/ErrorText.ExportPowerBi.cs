namespace Morph.CSContracts.Documentation
{
    public partial class ErrorText
    {
        /// <summary>
        /// The message of an export step whose column list is empty (ExportPowerBiAction).
        /// </summary>
        public const string ColumnListIsPropertyIsEmpty = "The column list is empty.";
    }
}
