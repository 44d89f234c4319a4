/*
 * Turns Azure blob metadata into one item that is either a folder or a file, holding the matching
 * CloudFolderInfo or CloudFileInfo. Azure has no real folders, so FromBlobItem and
 * FromBlobProperties guess. A blob with zero length and no content hash becomes a folder, and any
 * other blob becomes a file. FromPrefix builds a folder from a bare path prefix when no blob
 * metadata exists. Each factory sets exactly one of the two info properties, and IsFolder and
 * IsFile read from that.
 */
using System;
using System.IO;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.AzureBlobStorage;

public class AzureBlobStorageItem
{
    /// <summary>
    /// The constructors are private, so callers must go through the factories; this keeps exactly
    /// one of FolderInfo and FileInfo set.
    /// </summary>
    private AzureBlobStorageItem(CloudFolderInfo folderInfo)
    {
        FolderInfo = folderInfo;
    }

    private AzureBlobStorageItem(CloudFileInfo fileInfo)
    {
        FileInfo = fileInfo;
    }

    /// <summary>
    /// Determines whether a current instance is a folder.
    /// </summary>
    public bool IsFolder => FolderInfo != null;

    /// <summary>
    /// Determines whether a current instance is a file.
    /// </summary>
    public bool IsFile => FileInfo != null;

    /// <summary>
    /// These setters are public, so code outside the factories could set both infos and make
    /// IsFolder and IsFile true at once.
    /// </summary>
    public CloudFileInfo FileInfo { get; set; }
    public CloudFolderInfo FolderInfo { get; set; }

    /// <summary>
    /// Both length and hash are checked. A zero-byte blob with a stored hash, such as an uploaded
    /// empty file, stays a file, while a zero-byte marker blob without a hash becomes a folder.
    /// </summary>
    public static AzureBlobStorageItem FromBlobItem(BlobItem current)
    {
        // check if it's folder  - directory size = 0?
        if ((current.Properties.ContentHash is null || current.Properties.ContentHash.Length == 0) && current.Properties.ContentLength == 0)
        {
            var folderInfo = new CloudFolderInfo
            {
                Name = NixBasedPathUtil.GetFileNameWithExtension(current.Name),
                LastModified = current.Properties.LastModified?.DateTime ?? default,
                IsHidden = false,
                Path = current.Name,
                Id = current.Name,
            };
            return new AzureBlobStorageItem(folderInfo);
        }


        // A ContentLength of null is not equal to 0, so such a blob falls through to here and gets
        // FileSizeBytes 0.
        var fileInfo = new CloudFileInfo
        {
            Name = NixBasedPathUtil.GetFileNameWithExtension(current.Name),
            Id = current.Name,
            Created = current.Properties.CreatedOn?.DateTime ?? default,
            Extension = NixBasedPathUtil.GetFileExtension(current.Name)?.TrimStart('.') ?? string.Empty,
            NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(current.Name),
            FileSizeBytes = current.Properties.ContentLength ?? 0,
            LastModified = current.Properties.LastModified?.DateTime ?? default,
            MimeType = current.Properties.ContentType,
            Path = current.Name,
            IsHidden = false,
        };
        return new AzureBlobStorageItem(fileInfo);
    }

    /// <summary>
    /// Возвращает AzureBlobStorageItem по полному пути blob'а и его свойствам (без списка).
    /// </summary>
    public static AzureBlobStorageItem FromBlobProperties(string blobPath, BlobProperties props)
    {
        if (props is null) throw new ArgumentNullException(nameof(props));
        if (blobPath is null) throw new ArgumentNullException(nameof(blobPath));

        // эвристика "папка": размер 0 и нет хэша
        var hash = props.ContentHash;
        // Here ContentLength is not nullable, so a zero-byte blob without a hash is always classed
        // as a folder.
        var isLikelyFolder = props.ContentLength == 0 && (hash is null || hash.Length == 0);

        if (isLikelyFolder)
        {
            var folderInfo = new CloudFolderInfo
            {
                Name = NixBasedPathUtil.GetFileNameWithExtension(blobPath),
                LastModified = props.LastModified.DateTime,
                IsHidden = false,
                Path = blobPath,
                Id = blobPath
            };
            return new AzureBlobStorageItem(folderInfo);
        }

        var fileInfo = new CloudFileInfo
        {
            Name = NixBasedPathUtil.GetFileNameWithExtension(blobPath),
            Id = blobPath,
            Created = props.CreatedOn.DateTime,
            Extension = NixBasedPathUtil.GetFileExtension(blobPath)?.TrimStart('.') ?? string.Empty,
            NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(blobPath),
            FileSizeBytes = props.ContentLength,
            LastModified = props.LastModified.DateTime,
            MimeType = props.ContentType,
            Path = blobPath,
            IsHidden = false
        };
        return new AzureBlobStorageItem(fileInfo);
    }

    /// <summary>
    /// Синтетический элемент «папка» по префиксу (когда данных об объекте нет).
    /// </summary>
    public static AzureBlobStorageItem FromPrefix(string prefix)
    {
        if (prefix is null) throw new ArgumentNullException(nameof(prefix));

        // нормализуем; имя папки берём без хвостового '/'
        var normalized = NixBasedPathUtil.PreparePath(prefix, addStartSlash: true);
        // Without this trim, a prefix ending in "/" would yield an empty last segment as the
        // folder name.
        var folderPath = normalized.TrimEnd('/');

        var folderInfo = new CloudFolderInfo
        {
            Name = NixBasedPathUtil.GetFileNameWithExtension(folderPath),
            LastModified = default,
            IsHidden = false,
            Path = normalized,
            Id = normalized
        };
        return new AzureBlobStorageItem(folderInfo);
    }
}
