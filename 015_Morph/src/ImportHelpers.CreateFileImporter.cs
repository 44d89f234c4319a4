using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

internal static partial class ImportHelpers
{
    /// <summary>
    /// Wraps a reader that returns only fields. The import context is ignored, and the work runs
    /// synchronously inside Task.FromResult.
    /// </summary>
    internal static Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter CreateFileImporter(
        FSharpFunc<string, Morph.FSContracts.Field[]> reader)
    {
        return new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new TaskImportAdapter(reader).LoadAsync);
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class TaskImportAdapter
    {
        public FSharpFunc<string, Morph.FSContracts.Field[]> Reader;

        public TaskImportAdapter(FSharpFunc<string, Morph.FSContracts.Field[]> reader)
        {
            Reader = reader;
        }

        /// <summary>
        /// Runs the reader on the calling thread. The returned task is already completed.
        /// </summary>
        internal Task<Morph.DataDrivers.Common.ImportResult> LoadAsync(string filePath,
            Morph.DataDrivers.Common.ImportContext importContext)
        {
            return Task.FromResult(new Morph.DataDrivers.Common.ImportResult(Reader.Invoke(filePath)));
        }
    }
}
