namespace Morph.CSContracts.FileBrowser;

using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public abstract class FileBrowserBase
{
  #region Properties

  /// <summary>
  /// Defaults to "/".
  /// </summary>
  public string PathSeparator { get; set; } = "/";

  /// <summary>
  /// When true, names may hold sub-paths, and CombinePath adds a separator only between two
  /// non-empty parts.
  /// </summary>
  public bool PathSeparatorInNames { get; protected set; }

  public bool IgnoreCase { get; set; } = true;

  public bool AllowFiles { get; set; } = true;

  /// <summary> List of extensions (with starting dot) that are allowed to be listed. null = all extensions are allowed</summary>
  public string[]? AllowedExtensions { get; set; }
  #endregion

  #region Ctor

  public FileBrowserBase(bool allowFiles = true, string[]? allowedExtensions = null)
  {
    AllowFiles = allowFiles;
    AllowedExtensions = allowedExtensions;
  }

  #endregion

  public abstract Folder GetRootFolder();

  /// <summary>
  /// Clears the content of the given folder and browses it again.
  /// </summary>
  public Task Browse(Folder parentFolder, CancellationToken token)
  {
    // Existing entries are dropped first, so BrowseOverride always fills empty collections.
    parentFolder.Folders.Clear();
    parentFolder.Files.Clear();
    return BrowseOverride(parentFolder, token);
  }

  public abstract Task BrowseOverride(Folder parentFolder, CancellationToken cancellationToken);

  /// <summary> Returns true if the given extension passes the filter of the allowed extensions.</summary>
  protected bool IsFileAllowed(string ext)
  {
    if (!AllowFiles)
      return false;
    // A null or empty list allows every extension. Otherwise the match is exact and includes the
    // dot, so ".CSV" does not match ".csv".
    return CollectionUtil.IsListNullOrEmpty(AllowedExtensions) || AllowedExtensions.Contains(ext);
  }
}
