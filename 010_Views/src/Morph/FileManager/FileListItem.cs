/*
 * A display row for a file-manager list, built from a cloud file or folder record, with
 * preformatted size and modified text, an icon and a sort key that keeps folders apart from files.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataServices;
using System;
using System.Windows.Media;

namespace Morph.FileManager;

internal class FileListItem
{
    public string Id { get; private set; } = string.Empty;
    public string Path { get; private set; } = string.Empty;
    public string Name { get; private set; } = string.Empty;
    public string Extension { get; private set; } = string.Empty;
    public string SizeStr { get; private set; } = string.Empty;
    public string ModifiedStr { get; private set; } = string.Empty;

    /// <summary>
    /// Name drops the extension, while NameWithExtension keeps the full name. SizeStr stays empty
    /// when the size is unknown. The icon is chosen by extension.
    /// </summary>
    public FileListItem(CloudFileInfo file)
    {
        Id = file.Id;
        Path = file.Path;
        Name = file.NameWithoutExtension;
        NameWithExtension = file.Name;
        Extension = file.Extension;
        Size = file.FileSizeBytes;
        Modified = file.LastModified;
        SizeStr = Size.HasValue ? ContractsUtil.FormatSizeInBytes(Size.Value) : string.Empty;
        ModifiedStr = Modified.ToString();
        Image = ActionIcons.GetDefaultIcon(file.Extension);
        IsHidden = file.IsHidden;
    }

    /// <summary>
    /// Folder rows set no size, extension, modified time or NameWithExtension; they keep their
    /// defaults, and every folder gets the same icon.
    /// </summary>
    public FileListItem(CloudFolderInfo folder)
    {
        Id = folder.Id;
        Path = folder.Path;
        Name = folder.Name;
        IsFolder = true;
        Image = ActionIcons.GetAlternateIcon();
        IsHidden = folder.IsHidden;
    }

    public long? Size { get; private set; }
    public DateTime Modified { get; private set; }
    public ImageSource? Image { get; set; }
    public bool IsFolder { get; set; }
    public bool IsHidden { get; set; }
    public string NameWithExtension { get; private set; }

    /// <summary>
    /// Folder and file prefixes differ by one extra '!', so a folder and a file with the same Name
    /// always get different keys, and an ordinal sort keeps the two kinds in separate groups for
    /// names starting with letters or digits.
    /// </summary>
    public string SortName
    {
        get
        {
            return IsFolder ? "~~~!!!" + Name : "~~~!!!!" + Name;
        }
    }

    public string FormattedExtension => Extension.ToLower().PrependIfNotStartsWith(".");

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Factory wrappers over the constructors, used where a method group is needed instead of new.
    /// </summary>
    public static FileListItem FromFolder(CloudFolderInfo folder)
    {
        return new FileListItem(folder);
    }

    public static FileListItem FromFile(CloudFileInfo file)
    {
        return new FileListItem(file);
    }
}
