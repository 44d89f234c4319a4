/*
 * Identifies a file manager session by tab, scope, connector name and partition name, with value
 * equality over all four so it can serve as a dictionary key. The factory methods fix the scope:
 * Guid.Empty for the space file manager and a section id for board sections. For the public
 * folder, they use a fixed connector name and an empty partition.
 */
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Services.FileManager;

using System;

/// <summary>
/// Key used to identify an existing file manager session
/// </summary>
public class FileManagerSessionKey : IEquatable<FileManagerSessionKey>
{
    /// <summary>
    /// Stands in as the connector name of public folder keys, since the constructor requires a
    /// non-empty connector name; IsPublicFolder compares against it ordinally.
    /// </summary>
    public const string PublicFolderConnectorSentinel = "$publicFolder";

    public Guid TabId { get; }

    public Guid ScopeId { get; }

    public string ConnectorName { get; }

    /// <summary>
    /// Name of the partition
    /// </summary>
    public string PartitionName { get; }

    public FileManagerSessionKey(Guid tabId, Guid scopeId, string connectorName, string partitionName)
    {
        connectorName.EnsureNonEmptyStringArgument(nameof(connectorName));
        
        TabId = tabId;
        ScopeId = scopeId;
        ConnectorName = connectorName;
        // A null partition name is stored as empty, so keys built with null and with an empty
        // partition compare equal.
        PartitionName = partitionName ?? String.Empty;
    }

    public bool IsPublicFolder => string.Equals(ConnectorName, PublicFolderConnectorSentinel, StringComparison.Ordinal);

    public static FileManagerSessionKey ForSpaceFileManager(Guid tabId, string connectorName, string partitionName)
    {
        return new FileManagerSessionKey(tabId, Guid.Empty, connectorName, partitionName);
    }

    public static FileManagerSessionKey ForBoardSection(Guid tabId, Guid sectionId, string connectorName, string partitionName)
    {
        return new FileManagerSessionKey(tabId, sectionId, connectorName, partitionName);
    }

    public static FileManagerSessionKey ForPublicFolder(Guid tabId, Guid scopeId)
    {
        return new FileManagerSessionKey(tabId, scopeId, PublicFolderConnectorSentinel, String.Empty);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as FileManagerSessionKey);
    }

    public bool Equals(FileManagerSessionKey? other)
    {
        if (other == null)
        {
            return false;
        }

        return (TabId == other.TabId) &&
               (ScopeId == other.ScopeId) &&
               (string.Equals(ConnectorName, other.ConnectorName, StringComparison.Ordinal)) &&
               (string.Equals(PartitionName, other.PartitionName, StringComparison.Ordinal));
    }

    public override int GetHashCode()
    {
        // Mixes the hashes of the same four fields that Equals compares, so equal keys hash equal.
        return ((TabId.GetHashCode() * 397 ^ ScopeId.GetHashCode()) * 397 ^ ConnectorName.GetHashCode()) * 397 ^
               (PartitionName != null ? PartitionName.GetHashCode() : 0);
    }
}
