using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Fs;

namespace Morph.DataDrivers.Excel.Import.Model
{
    /// <summary>
    /// The interface for classes representing files or worksheets within a workbook
    /// </summary>
    public interface IWorkbookEntry
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Gets an indicator whether the item is hidden
        /// </summary>
        bool IsHidden { get; }
    }
}
