/*
 * Base for file and folder requests that checks a proposed name for characters forbidden in file
 * names or paths.
 */
using System.IO;
using System.Linq;

namespace Morph.Server.Dto.V1.Spaces
{
    public abstract class FileOpRequestBaseDto
    {
        /// <summary>
        /// Built once from the platform's invalid file-name and path characters, with '/' added so
        /// a name cannot contain a forward slash.
        /// </summary>
        private static readonly char[] invalidChars = Path.GetInvalidFileNameChars()
            .Union(Path.GetInvalidPathChars())
            .Union(new[] { '/' })
            .ToArray();

        /// <summary>
        /// Each forbidden character is reported once: "a//b" gives wrongChars "/" and returns
        /// false, and an empty string returns true.
        /// </summary>
        protected bool IsValidName(string value, out string wrongChars)
        {
            var found = string.Join(string.Empty, invalidChars.Intersect(value.ToCharArray()));
            wrongChars = found;
            return found.Length == 0;
        }
    }
}
