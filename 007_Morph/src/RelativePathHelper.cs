/*
 * Turns a file path into one relative to a project file, but only when the file lies inside the
 * project's folder. ConvertToRelativePathIfInProjectDirectory screens the input with
 * IsUnderDirectory and then calls GetRelativePath, which builds two Uris and lets MakeRelativeUri
 * produce the relative form.
 */
using System;
using System.IO;
using Morph.CSContracts.Util;

namespace Morph {

  public static class RelativePathHelper {

    public static string GetRelativePath(string fileName, string projectFilePath) {
      if(!StringUtil.AreStringsEqualCaseInsensitive(fileName, projectFilePath)) {
        // A Uri made from the project file resolves against its folder, so C:\proj\a.proj and
        // C:\proj\src\b.cs give "src/b.cs".
        var u1 = new Uri((fileName));
        var u2 = projectFilePath == fileName ? new Uri(Path.GetDirectoryName(projectFilePath)) : new Uri(projectFilePath);
        var u = u2.MakeRelativeUri(u1);

        // Uri output is percent-escaped with forward slashes, so %20 turns back into a space and
        // "src/b.cs" becomes "src\b.cs".
        fileName = Uri.UnescapeDataString(u.ToString());
        fileName = fileName.Replace("/", "\\");
      }
      else {
        // The project file itself, compared case-insensitively, reduces to its bare name, e.g.
        // C:\proj\a.proj gives a.proj.
        fileName = Path.GetFileName(fileName);
      }
      return fileName;
    }

    public static string ConvertToRelativePathIfInProjectDirectory(string fileName, string projectFilePath) {
      // Empty, UNC or '//' paths, and files outside the project folder, are returned unchanged.
      // The folder must end at a separator, so C:\proj2\x does not pass for C:\proj.
      if(string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(projectFilePath) ||
         FileSystemUtil.PathIsUNC(fileName) || FileSystemUtil.PathIsUNC(projectFilePath) ||
         fileName.StartsWith(@"//") || !IsUnderDirectory(fileName, Path.GetDirectoryName(projectFilePath)))
        return fileName;

      // The Uri constructor throws UriFormatException on a path it cannot parse, and the original
      // fileName is then returned.
      try {
        fileName = GetRelativePath(fileName, projectFilePath);
      }
      catch (UriFormatException) {
        // намеренно игнорируем исключение
      }

      return fileName;
    }

    private static bool IsUnderDirectory(string fileName, string directory) {
      if(!StringUtil.StringStartsWithCaseInsensitive(fileName, directory))
        return false;
      // A folder already ending in a separator marks the boundary itself, and equal length means
      // the path is the folder.
      if(string.IsNullOrEmpty(directory) || directory.EndsWith('\\') || directory.EndsWith('/') || fileName.Length == directory.Length)
        return true;
      char next = fileName[directory.Length];
      return next == '\\' || next == '/';
    }
  }
}
