/*
 * Row model for a file-browser list, built either from cloud folder info or from cloud file info
 * through the static factories. The file constructor splits the path into name and extension and
 * precomputes display strings for size and modification time. The folder constructor sets only the
 * path, name, folder flag and image. Two items are equal when their paths and folder flags match.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.IO;
using System.Windows.Media;

namespace Morph.FileBrowserApp
{
  internal class FileListItem
  {
    public string Path { get; private set; } = string.Empty;
    public string Name { get; private set; } = string.Empty;
    public string Extension { get; private set; } = string.Empty;
    public string SizeStr { get; private set; } = string.Empty;
    public String ModifiedStr { get; private set; } = string.Empty;

    public FileListItem(string filePath, long? size, DateTime modified)
    {
      this.Path = filePath;
      // For "docs/report.pdf" Name becomes "report" and Extension ".pdf", and
      // FileNameWithExtension joins them back into "report.pdf".
      this.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
      this.Extension = System.IO.Path.GetExtension(filePath);
      this.Size = size;
      this.Modified = modified;

      // A null size gives an empty size string instead of a formatted value.
      this.SizeStr = size.HasValue ? ContractsUtil.FormatSizeInBytes(size.Value) : string.Empty;
      this.ModifiedStr = this.Modified.ToString();
      this.Image = Global.GetImageSource("triangle");
    }

    public FileListItem(string folderPath)
    {
      this.Path = folderPath;
      // GetFileName keeps the whole last segment, dots included, and Extension stays empty, so
      // FileNameWithExtension returns the full folder name. A path ending in a separator yields an
      // empty Name.
      this.Name = System.IO.Path.GetFileName(folderPath);
      this.IsFolder = true;
      this.Image = Global.GetImageSource("trianglegreen");
    }

    public long? Size { get; private set; }
    public DateTime Modified { get; private set; }
    public ImageSource Image { get; set; }
    public bool IsFolder { get; set; }
    public string FileNameWithExtension { get { return this.Name + this.Extension; } }

    public static FileListItem FromFolder(CloudFolderInfo folder)
    {
      return new FileListItem(folder.Path);
    }
    public static FileListItem FromFile(CloudFileInfo file)
    {
      return new FileListItem(file.Path, file.FileSizeBytes, file.LastModified);
    }

    /// <summary>
    /// This overload only applies when called with a FileListItem argument, while object.Equals and
    /// GetHashCode keep reference behaviour.
    /// </summary>
    public bool Equals(FileListItem other)
    {
      if (other == null) return false;
      return other.Path == this.Path && other.IsFolder == this.IsFolder;
    }
  }
}
