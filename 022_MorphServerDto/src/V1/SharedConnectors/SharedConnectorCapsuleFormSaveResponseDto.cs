/*
 * Capsule save response: an editor policy, initialized non-null, plus an optional save token.
 */
namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class SharedConnectorCapsuleFormSaveResponseDto
{
    public ConnectorEditorPolicyDto EditorPolicy { get; set; } = new();
    public string? CapsuleSaveToken { get; set; }
}
