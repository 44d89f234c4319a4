/*
 * Adds an IsHidden check to file-system entries by testing the Hidden bit in their attributes.
 */
using System.IO;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Helper;

public static class FileSystemExtensions {
    public static bool IsHidden(this IFileSystemInfo fileOrDir)
    {
        return (fileOrDir.Attributes & FileAttributes.Hidden) != 0;
    }
}
