using System;
using System.IO;
using System.Linq;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Temporary files are named "~" + a new GUID + ".tmp"; listings hide them and uploads write to
    /// them before the final rename.
    /// </summary>
    public class FileUtils : IFileUtils
    {
        private const string TempFilePrefix = "~";
        private const string TempFileExtension = ".tmp";

        // The characters Windows refuses in a file name; the server keeps to them on every system.
        private static readonly char[] InvalidFileNameChars =
            Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).Distinct().ToArray();

        public string GenerateTempFileName()
        {
            return TempFilePrefix + Guid.NewGuid().ToString("N") + TempFileExtension;
        }

        // The result writers to the public folder (PublicFolderDatasetWriter, ResultManagerApiController) name
        // their temporary files by a bare GUID ("N") + ".tmp": those count as temporary too.
        public bool IsTemporaryFile(string fileName)
        {
            return fileName != null
                && fileName.EndsWith(TempFileExtension, StringComparison.OrdinalIgnoreCase)
                && (fileName.StartsWith(TempFilePrefix, StringComparison.Ordinal)
                    || Guid.TryParseExact(fileName.Substring(0, fileName.Length - TempFileExtension.Length), "N", out _));
        }

        public bool IsValidFileName(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName)
                && fileName != "."
                && fileName != ".."
                && fileName.IndexOfAny(InvalidFileNameChars) < 0;
        }
    }
}
