/*
 * Capsule save request: a UI profile key, an optional save token, and field values keyed by string
 * that start empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class SharedConnectorCapsuleSaveRequestDto
{
    /// <summary>
    /// Defaults to empty, so omitting it fails [Required].
    /// </summary>
    [Required(ErrorMessage = "UiProfileKey required.")]
    public string UiProfileKey { get; set; } = "";

    public string? CapsuleSaveToken { get; set; }
    public Dictionary<string, string> Values { get; set; } = new();
}
