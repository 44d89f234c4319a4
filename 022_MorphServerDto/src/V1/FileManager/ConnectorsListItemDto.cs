/*
 * Describes one connector: its name, whether it has partitions, what a partition is called in
 * display, and an optional default partition. The constructor enforces its rules, but the public
 * setters can change any field afterwards without checks.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public class ConnectorsListItemDto
    {
        public ConnectorsListItemDto(string connectorName, bool hasPartitions, string? partitionDisplayName, PartitionDto? defaultPartition)
        {
            // A null or empty connector name is rejected before anything is assigned.
            if (string.IsNullOrEmpty(connectorName))
            {
                throw new ArgumentException($"'{nameof(connectorName)}' cannot be null or empty.", nameof(connectorName));
            }

            // A display name is needed only when the connector has partitions; for example,
            // hasPartitions false with a null display name is accepted.
            if (hasPartitions && string.IsNullOrEmpty(partitionDisplayName))
            {
                throw new ArgumentException($"'{nameof(partitionDisplayName)}' cannot be null or empty.", nameof(partitionDisplayName));
            }

            ConnectorName = connectorName;
            HasPartitions = hasPartitions;
            PartitionDisplayName = partitionDisplayName;
            DefaultPartition = defaultPartition;
        }

        public string ConnectorName { get; set; }

        public bool HasPartitions { get; set; }

        public string? PartitionDisplayName { get; set; }

        public PartitionDto? DefaultPartition { get; set; }
    }
}
