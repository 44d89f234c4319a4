using System.Threading.Tasks;

internal static partial class ImportHelpers
{
    internal sealed partial class DelimitedTextImportState
    {
        /// <summary>
        /// The file importer that ExecuteDelimitedTextImport hands to RunImportAction: reads one
        /// file with the state's parser choice and options.
        /// </summary>
        internal Task<Morph.DataDrivers.Common.ImportResult> iet(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportDelimitedTextAsync(Context, UseNewParser, Options, filePath, importContext);
        }
    }
}
