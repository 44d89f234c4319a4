using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// The dataset file module as the dataset import action reads it: the extension of a saved dataset file
    /// (".dataset", the one the desktop's table export gives its dataset files).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Import
    {
        public static string DatasetFileExtension => ".dataset";
    }
}
