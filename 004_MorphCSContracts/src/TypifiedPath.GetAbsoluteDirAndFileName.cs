using System;
using System.IO;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts
{
    public partial class TypifiedPath
    {
        /// <summary>
        /// The absolute path (as GetAbsolutePathValue gives it) split into its folder (Item1) and its last
        /// segment (Item2), the file name or a file mask such as "*.csv". An empty path gives two empty texts.
        /// </summary>
        public Tuple<string, string> GetAbsoluteDirAndFileName(Project project, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            string path = GetAbsolutePathValue(project, parameters, metaDataset);
            if (string.IsNullOrEmpty(path))
            {
                return Tuple.Create(string.Empty, string.Empty);
            }

            return Tuple.Create(Path.GetDirectoryName(path) ?? path, Path.GetFileName(path));
        }
    }
}
