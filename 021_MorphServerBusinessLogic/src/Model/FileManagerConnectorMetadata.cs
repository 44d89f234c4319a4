/*
 * Holds a file manager connector's name and its partition details, taken either from explicit
 * values that are validated, or straight from a data connector and the location it exposes.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using System;

namespace Morph.Server.BusinessLogic.Model;

/// <summary>
/// Relevant metadata related to the file manager connector/location
/// </summary>
public class FileManagerConnectorMetadata
{
    public string ConnectorName { get; }

    public bool HasPartitions { get; }

    public string PartitionDisplayName { get; }

    public Partition DefaultPartition { get; }

    public FileManagerConnectorMetadata(
        string connectorName,
        bool hasPartitions,
        string partitionDisplayName,
        Partition defaultPartition)
    {
        StringUtil.EnsureNonEmptyStringArgument(connectorName, nameof(connectorName));

        // Partition fields are required only when partitions exist; otherwise partitionDisplayName
        // and defaultPartition may be empty or null and are stored unchanged.
        if (hasPartitions)
        {
            StringUtil.EnsureNonEmptyStringArgument(partitionDisplayName, nameof(partitionDisplayName));
            // Discard assignment exists only to throw when the default partition is null.
            _ = defaultPartition ?? throw new ArgumentNullException(nameof(defaultPartition));
        }

        ConnectorName = connectorName;
        HasPartitions = hasPartitions;
        PartitionDisplayName = partitionDisplayName;
        DefaultPartition = defaultPartition;
    }


    /// <summary>
    /// Unlike the first constructor, this one applies no partition checks; values are copied as the
    /// location reports them, even if inconsistent.
    /// </summary>
    public FileManagerConnectorMetadata(
        DataConnectorBase dataConnector,
        ILocation location)
    {
        _ = dataConnector ?? throw new ArgumentNullException(nameof(dataConnector));
        _ = location ?? throw new ArgumentNullException(nameof(location));

        ConnectorName = dataConnector.Name;
        HasPartitions = location.HasPartitions;
        PartitionDisplayName = location.PartitionDisplayName;
        DefaultPartition = location.DefaultPartition;
    }
}
