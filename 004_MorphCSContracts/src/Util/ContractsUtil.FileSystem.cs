using System;
using System.IO;
using System.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The longest file name (with its extension) most file systems take.
        /// </summary>
        private const int MaxFileNameLength = 255;

        /// <summary>
        /// A name (a table, a dataset, a remote file) made fit to be a local file name: every character the file
        /// system does not take in a name becomes "_", trailing dots and spaces go, and the name is cut so that it
        /// still fits with the extension its caller appends (given with or without its "."; may be null). Null or
        /// empty gives an empty name.
        /// </summary>
        public static string SanitizeNameForFileSystem(string name, string extension)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            char[] invalid = Path.GetInvalidFileNameChars();
            string result = new string(name.Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray()).TrimEnd('.', ' ');

            int extensionLength = string.IsNullOrEmpty(extension) ? 0 : extension.TrimStart('.').Length + 1;
            int maxLength = Math.Max(1, MaxFileNameLength - extensionLength);
            if (result.Length > maxLength)
            {
                result = result.Substring(0, maxLength).TrimEnd('.', ' ');
            }

            return result;
        }

        /// <summary>
        /// The local path a file of the given name gets in the folder: the full path (Item1) and the file name made
        /// fit for the file system (Item2, see <see cref="SanitizeNameForFileSystem"/>).
        /// </summary>
        public static Tuple<string, string> SanitizeFullPathForFileSystem(string folderPath, string fileName)
        {
            string name = SanitizeNameForFileSystem(fileName, null);
            return new Tuple<string, string>(Path.Combine(folderPath ?? string.Empty, name), name);
        }
    }
}
