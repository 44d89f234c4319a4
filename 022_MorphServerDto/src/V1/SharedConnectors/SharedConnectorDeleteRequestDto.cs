/*
 * Delete request identifying a connector by name, with its last-updated time and an optional write
 * password hash.
 */
using System;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorDeleteRequestDto
    {
        public string? Name { get; set; }
        public DateTime LastUpdated { get; set; }
        public string? WritePasswordHash { get; set; }
    }
}
