/*
 * Resolves a relative path to a full path under a base path, rejecting rooted paths and any "." or
 * ".." segment, with all path work done through the injected IFileSystem.
 */
using System;
using System.Linq;
using System.IO.Abstractions;

using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public class FilePathMapper : IFilePathMapper
    {
        internal IFileSystem fileSystem;

        public FilePathMapper(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public string Map(string basePath, string relativePath)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                throw new Exception("Base path is not set for file mapping");
            }

            // Slashes are trimmed from both ends and unified to backslashes, so "/a/b/" becomes
            // "a\b"; null becomes empty.
            string part = (relativePath ?? string.Empty).Trim(new[] { '/', '\\' }).Replace("/", @"\");
            if (fileSystem.Path.IsPathRooted(part))
            {
                throw new Exception("Wrong relative path format");
            }

            string[] splited = part.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (splited.Any(bl => bl == "." || bl == ".."))
            {
                throw new Exception("Wrong relative path format");
            }

            // Separators are converted to the host's before combining; an empty part yields
            // basePath's own full path.
            string p = fileSystem.Path.Combine(basePath, part.Replace('\\', fileSystem.Path.DirectorySeparatorChar));
            return fileSystem.Path.GetFullPath(p);
        }
    }
}
