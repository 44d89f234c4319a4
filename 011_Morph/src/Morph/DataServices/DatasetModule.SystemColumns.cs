using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class DatasetModule
    {
        /// <summary>Name of the system column into which drivers collect row errors (export results).</summary>
        public const string SysColErrors = "Errors";
    }
}
