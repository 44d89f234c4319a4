/*
 * Pairs a capsule key with its form fields; both start as empty values rather than null.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class CapsuleProfileDto
    {
        public string Key { get; set; } = "";

        public List<CapsuleFormFieldDto> Fields { get; set; } = new List<CapsuleFormFieldDto>();
    }
}
