/*
 * Holds a folder's subfolders and keeps each child's ParentFolder pointing at the owning folder.
 * FileBrowserItem.Path walks these links to build paths.
 */
namespace Morph.CSContracts.FileBrowser;

using System.Collections.ObjectModel;

public class FolderCollection : Collection<Folder>
{
  public FolderCollection(Folder parentFolder)
  {
    ParentFolder = parentFolder;
  }

  public Folder ParentFolder { get; }

  protected override void InsertItem(int index, Folder item)
  {
    item.ParentFolder = ParentFolder;
    base.InsertItem(index, item);
  }

  protected override void RemoveItem(int index)
  {
    // A removed folder becomes parentless, so its IsRoot turns true and its Path no longer
    // includes this folder.
    this[index].ParentFolder = null;
    base.RemoveItem(index);
  }

  protected override void SetItem(int index, Folder item)
  {
    this[index].ParentFolder = null;
    item.ParentFolder = ParentFolder;
    base.SetItem(index, item);
  }
}
