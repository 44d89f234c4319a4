/*
 * A node in the browse tree whose child collections are bound to it, so items added there get this
 * folder as parent.
 */
namespace Morph.CSContracts.FileBrowser;

public class Folder : FileBrowserItem
{
  #region Ctor

  public Folder(FileBrowserBase fileBrowser)
    : base(fileBrowser)
  {
    Folders = new FolderCollection(this);
    Files = new FileCollection(this);
  }

  #endregion

  public FolderCollection Folders { get; set; }

  public FileCollection Files { get; set; }

  public bool IsRoot => ParentFolder == null;
}
