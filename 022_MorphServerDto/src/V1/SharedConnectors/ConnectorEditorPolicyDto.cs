/*
 * Describes how a shared connector may be edited: credential scope, capsule status, editor mode,
 * permission flags, and an optional profile key and save tokens. The three string fields default
 * to empty, and nested classes list their known values.
 */
namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class ConnectorEditorPolicyDto
{
    public string CredentialScope { get; set; } = "";
    public string CapsuleStatus { get; set; } = "";
    public bool CanEditBase { get; set; }
    public bool CanAuthorizePerSpace { get; set; }
    public bool CanAuthorizePerUser { get; set; }
    public string EditorMode { get; set; } = "";

    public string? CapsuleUiProfileKey { get; set; }
    public string? SharedSaveToken { get; set; }
    public string? CapsuleSaveToken { get; set; }

    /// <summary>
    /// These are const strings, so other assemblies embed the values at compile time and must be
    /// rebuilt if one changes.
    /// </summary>
    public static class CredentialScopes
    {
        public const string Shared = "Shared";
        public const string PerUser = "PerUser";
    }

    public static class CapsuleStatuses
    {
        public const string NotApplicable = "NotApplicable";
        public const string AuthorizationRequired = "AuthorizationRequired";
        public const string Resolved = "Resolved";
        public const string Stale = "Stale";
    }

    public static class EditorModes
    {
        public const string FullConnector = "FullConnector";
        public const string CapsuleOnly = "CapsuleOnly";
        public const string ReadOnly = "ReadOnly";
    }
}
