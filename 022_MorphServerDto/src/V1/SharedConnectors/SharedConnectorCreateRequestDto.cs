/*
 * Shared connector create request: id, data, user name and an optional password hash.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorCreateRequestDto
    {
        public string? WritePasswordHash { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// Starts non-null, so [Required] only fails when null is assigned explicitly, such as by a
        /// JSON null.
        /// </summary>
        [Required(ErrorMessage = "Connector data required.")]
        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();

        public string UserName { get; set; } = "";
    }
}
