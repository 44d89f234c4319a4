namespace Morph.CSContracts.FileBrowser;

/// <summary>
/// Represents a remote file object.
/// </summary>
public class File : FileBrowserItem
{
  public File(FileBrowserBase fileBrowser)
    : base(fileBrowser)
  {
  }

  /// <summary>
  /// Stays null unless the browser sets it.
  /// </summary>
  public long? Size { get; set; }
}
