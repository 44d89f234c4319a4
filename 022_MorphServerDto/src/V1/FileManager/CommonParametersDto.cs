/*
 * Parameters shared by file manager calls; TabId is nullable so that Required can reject a request
 * that omits it, and PartitionName may be left out.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public sealed class CommonParametersDto
    {
        [Required]
        public Guid? TabId { get; set; }

        [Required]
        public string ConnectorName { get; set; }

        public string? PartitionName { get; set; }
    }
}
