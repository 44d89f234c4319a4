/*
 * Enumerates the kinds of parameter value, each paired with a display label through its
 * Description attribute.
 */
namespace Morph.CSContracts.Parameters
{
    public enum ParameterType
    {
        /// <summary>
        /// One member serves both text and numeric values.
        /// </summary>
        [System.ComponentModel.Description("Text or number")] Text,
        [System.ComponentModel.Description("File name")] FilePath,
        [System.ComponentModel.Description("Folder path")] FolderPath,
        [System.ComponentModel.Description("Date")] Date,
        [System.ComponentModel.Description("Calculated")] Calculated
    }
}
