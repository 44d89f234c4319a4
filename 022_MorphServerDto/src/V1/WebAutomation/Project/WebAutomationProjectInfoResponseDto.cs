/*
 * Returns a project's web task sharing references and parameters, plus optional editor info and
 * signature.
 */
using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.Dto.V1.WebAutomation.Project;

public class WebAutomationProjectInfoResponseDto
{
    public WebTaskRefDto[] ProjectSharing { get; set; } = null!;

    public MorphProjectParameterItemDto[] Parameters { get; set; } = null!;

    public EditorInfoDto? EditorInfo { get; set; }

    public string? Signature { get; set; }
}
