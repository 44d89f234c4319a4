using System;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Base info about any item in the catalog
/// </summary>
public abstract class CatalogItemBase
{
    /// <summary>
    /// Defaults to Guid.Empty, which CatalogItem.IsNew reads as "not a real catalog item".
    /// </summary>
    private Guid _id;
    /// <summary>
    /// The unique identifier in our catalog
    /// </summary>
    public Guid Id
    {
        get { return _id; }
        set { _id = value; }
    }

    private Guid? _parentId = null;
    /// <summary>
    /// The unique identifier of our parent directory
    /// </summary>
    public Guid? ParentId
    {
        get { return _parentId; }
        set { _parentId = value; }
    }

    private string _name = String.Empty;
    /// <summary>
    /// The name of the file on our server
    /// </summary>
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    private string _fullPath = string.Empty;
    /// <summary>
    /// The complete path including all folders up to and including our parent folder and containing us within
    /// </summary>
    public string FullPath
    {
        get { return _fullPath; }
        set { _fullPath = value; }
    }

    /// <summary>
    /// The complete path including all folders up to and including our parent folder
    /// 
    /// Is $ROOT\a\b\c\d and not $ROOT\a\b\c\d\myResult so that client doesn't need to
    /// trim out last directory name from FullPath
    /// 
    /// Returns null if there is no parent or if this the CatalogDirectory item because
    /// we are a direct descendant of ROOT
    /// </summary>
    public string? ParentDirectoryPathTrimmed
    {
        get
        {
            string? fullPath = FullPath;
            // Null, empty or whitespace-only paths are returned exactly as given. The result can
            // therefore be null even though FullPath defaults to empty.
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return fullPath;
            }

            // This is an exact type match. A directory gets its own full path back, but a class
            // derived from CatalogDirectory is trimmed like any other item.
            if (GetType() == typeof(CatalogDirectory))
            {
                return fullPath;
            }

            return GetParentDirectoryPath(fullPath);
        }
    }

    /// <summary>
    /// Gets the parent directory from the given full path
    /// </summary>
    private static string? GetParentDirectoryPath(string? fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath))
        {
            return fullPath;
        }

        // Only backslash counts as a separator. For example, "$ROOT\a\b\myResult" gives
        // "$ROOT\a\b".
        int pathSeparatorIndex = fullPath.LastIndexOf('\\');
        // With no backslash, or only a leading one at index 0, the result is an empty string. For
        // example, both "myResult" and "\myResult" give "".
        if (pathSeparatorIndex >= 1)
        {
            return fullPath.Substring(0, pathSeparatorIndex);
        }

        return String.Empty;
    }

    private string _createdBy = String.Empty;
    /// <summary>
    /// The user who created this item
    /// </summary>
    public string CreatedBy
    {
        get { return _createdBy; }
        set { _createdBy = value; }
    }

    private string _lastEditedBy = String.Empty;
    /// <summary>
    /// The last user who edited the item
    /// </summary>
    public string LastEditedBy
    {
        get { return _lastEditedBy; }
        set { _lastEditedBy = value; }
    }

    private DateTime? _lastEdited = null;
    /// <summary>
    /// When it was last edited
    /// </summary>
    public DateTime? LastEdited
    {
        get { return _lastEdited; }
        set { _lastEdited = value; }
    }
}
