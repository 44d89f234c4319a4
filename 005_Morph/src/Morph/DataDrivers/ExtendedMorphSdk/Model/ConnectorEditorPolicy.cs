/*
 * Holds what a connector editor may show and do: credential scope, capsule status and editor mode
 * as strings, three permission flags, an optional UI profile key and two optional save tokens. The
 * nested constant classes list the expected string values, each equal to its own identifier
 * through nameof. The setters accept any string and do not check it against those constants.
 * Strings start empty, flags start false, and the optional fields stay null until assigned.
 */
using Morph.CSContracts.Catalog;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class ConnectorEditorPolicy
{
    private string _credentialScope = String.Empty;
    private string _capsuleStatus = String.Empty;
    private string _editorMode = String.Empty;
    private bool _canEditBase;
    private bool _canAuthorizePerSpace;
    private bool _canAuthorizePerUser;
    private string? _capsuleUiProfileKey;
    
    private string? _sharedSaveToken;
    private string? _capsuleSaveToken;
        
    /// <summary>
    /// nameof makes each value the identifier's text, for example PerUser holds "PerUser".
    /// </summary>
    public static class CredentialScopes
    {
        public const string Shared = nameof(Shared);
        public const string PerUser = nameof(PerUser);
    }

    /// <summary>
    /// Four statuses. The string-valued property below starts empty, which matches none of them
    /// until assigned.
    /// </summary>
    public static class CapsuleStatuses
    {
        public const string NotApplicable = nameof(NotApplicable);
        public const string AuthorizationRequired = nameof(AuthorizationRequired);
        public const string Resolved = nameof(Resolved);
        public const string Stale = nameof(Stale);
    }

    /// <summary>
    /// Three modes. Until EditorMode is set it holds an empty string, which is none of these.
    /// </summary>
    public static class EditorModes
    {
        public const string FullConnector = nameof(FullConnector);
        public const string CapsuleOnly = nameof(CapsuleOnly);
        public const string ReadOnly = nameof(ReadOnly);
    }
    
    public string CredentialScope
    {
        get { return _credentialScope; }
        set { _credentialScope = value; }
    }
    
    public string CapsuleStatus
    {
        get { return _capsuleStatus; }
        set { _capsuleStatus = value; }
    }
    
    public string EditorMode
    {
        get { return _editorMode; }
        set { _editorMode = value; }
    }
    
    public bool CanEditBase
    {
        get { return _canEditBase; }
        set { _canEditBase = value; }
    }
    
    public bool CanAuthorizePerSpace
    {
        get { return _canAuthorizePerSpace; }
        set { _canAuthorizePerSpace = value; }
    }
    
    public bool CanAuthorizePerUser
    {
        get { return _canAuthorizePerUser; }
        set { _canAuthorizePerUser = value; }
    }
    
    public string? CapsuleUiProfileKey
    {
        get { return _capsuleUiProfileKey; }
        set { _capsuleUiProfileKey = value; }
    }
    
    public string? SharedSaveToken
    {
        get { return _sharedSaveToken; }
        set { _sharedSaveToken = value; }
    }
    
    public string? CapsuleSaveToken
    {
        get { return _capsuleSaveToken; }
        set { _capsuleSaveToken = value; }
    }
}
