namespace Morph.CSContracts.FileBrowser;


using System;

/// <summary>
/// Represents remote file or a folder
/// </summary>
public abstract class FileBrowserItem
{
  #region Ctor

  public FileBrowserItem(FileBrowserBase fileBrowser)
  {
    FileBrowser = fileBrowser;
  }

  #endregion

  /// <summary> File browser object that was the owner of this object.</summary>
  public FileBrowserBase FileBrowser { get; set; }

  /// <summary> Descriptive name, not necessarily syntactically correct. </summary>
  public string DisplayName { get; set; } = string.Empty;

  /// <summary> File or folder name, not containing parent folders. </summary>
  public string Name { get; set; } = string.Empty;

  /// <summary>
  /// Empty string until set.
  /// </summary>
  public object Tag { get; set; } = string.Empty;

  public DateTime DateModified { get; set; }

  public bool IsHidden { get; set; }

  public Folder? ParentFolder { get; set; }

  /// <summary>
  /// Walks up the parent chain and prepends each non-empty folder name, so a root with an empty
  /// name adds nothing. With root "" &gt; "a" &gt; "b" and separator "/", this gives "a/b/" when
  /// names hold no separators, or "a/b" when they may.
  /// </summary>
  public string Path
  {
    get
    {
      var path = string.Empty;
      var folder = ParentFolder;
      while (folder != null)
      {
        if (!string.IsNullOrEmpty(folder.Name))
        {
          path = CombinePath(folder.Name, path, FileBrowser.PathSeparator, FileBrowser.PathSeparatorInNames);
        }
        folder = folder.ParentFolder;
      }
      return path;
    }
  }

  /// <summary>
  /// Both forms of Path give "a/b/f.csv" for a file "f.csv".
  /// </summary>
  public string FullPath => CombinePath(Path, Name, FileBrowser.PathSeparator, FileBrowser.PathSeparatorInNames);

  /// <summary>For files only, without separator and extension</summary>
  public string NameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(Name);


  /// <summary>
  /// Combines two string path with the specified path separator.
  /// </summary>
  /// <param name="pathSeparatorInNames">True to treat the "name" as a sub-path</param>
  public static string CombinePath(string path, string nameToAppend, string pathSeparator, bool pathSeparatorInNames)
  {
    var newPath = path;
    // A separator is added when the path is non-empty and lacks a trailing one, even if the name
    // is empty.
    if (!pathSeparatorInNames)
    {
      if (!string.IsNullOrEmpty(newPath) && !newPath.EndsWith(pathSeparator))
      {
        newPath += pathSeparator;
      }
    }
    else
    {
      // A separator goes only between two non-empty parts, with no check for one already present.
      if (!string.IsNullOrEmpty(newPath) && !string.IsNullOrEmpty(nameToAppend))
      {
        newPath += pathSeparator;
      }
    }

    newPath += nameToAppend;
    return newPath;
  }

  #region Overrides

  public override string ToString()
  {
    return FullPath;
  }

  #endregion
}
