/*
 * Holds nullable edit metadata: error text, who edited and when.
 */
using System;

namespace Morph.Server.Dto.V1.Projects;

public sealed class EditorInfoDto
{
    public string? ErrorText { get; set; }
    public string? EditedBy { get; set; }
    public DateTime? LastEdited { get; set; }
}
