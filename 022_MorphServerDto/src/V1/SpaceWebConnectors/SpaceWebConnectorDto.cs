using Morph.Server.Dto.V1.SharedConnectors;
using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SpaceWebConnectors
{
    /// <summary>
    /// CapsuleFormValues has no default and stays null unless set. The strings default to empty and
    /// EditorPolicy to a new instance.
    /// </summary>
    public sealed class SpaceWebConnectorDto
    {
        public string Class { get; set; } = string.Empty;

        /// <summary>
        /// Must be supplied by the client, must be unique for a space.
        /// </summary>
        public Guid RecordId { get; set; }

        /// <summary>
        /// The stored connector name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The stored connector note.
        /// </summary>
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Dictionary of values for form capsules.
        /// </summary>
        public Dictionary<string, string> CapsuleFormValues { get; set; }

        public ConnectorEditorPolicyDto EditorPolicy { get; set; } = new ConnectorEditorPolicyDto();
    }
}
