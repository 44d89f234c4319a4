/*
 * Holds a connector's credential choices as plain fields behind getter and setter pairs, and
 * offers two preset factories. Nothing is validated or derived, except in CanAuthorize, which
 * reads two of the flags. Both presets set scope, kind, mode and the four flags, and leave label,
 * hint and note null.
 */
using Morph.CSContracts.DataConnectors.Capsules;

internal sealed class CredentialSettings
{
    /// <summary>
    /// An instance built with the constructor keeps every field at its type default; only the
    /// factories and setters change them.
    /// </summary>
    private ConnectorCredentialScope scope;
    private CredentialKind kind;
    private CredentialMode mode;
    private bool saveToken;
    private bool isTemplate;
    private bool isDefault;
    private string? label;
    private string? hint;
    private string? note;

    public CredentialSettings()
    {
    }

    public ConnectorCredentialScope GetScope()
    {
        return this.scope;
    }

    public void SetScope(ConnectorCredentialScope value)
    {
        this.scope = value;
    }

    public CredentialKind GetKind()
    {
        return this.kind;
    }

    public void SetKind(CredentialKind value)
    {
        this.kind = value;
    }

    public CredentialMode GetMode()
    {
        return this.mode;
    }

    public void SetMode(CredentialMode value)
    {
        this.mode = value;
    }

    public bool GetSaveToken()
    {
        return this.saveToken;
    }

    public void SetSaveToken(bool value)
    {
        this.saveToken = value;
    }

    public bool GetIsTemplate()
    {
        return this.isTemplate;
    }

    public void SetIsTemplate(bool value)
    {
        this.isTemplate = value;
    }

    public bool GetIsDefault()
    {
        return this.isDefault;
    }

    public void SetIsDefault(bool value)
    {
        this.isDefault = value;
    }

    public string? GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string? value)
    {
        this.label = value;
    }

    public string? GetHint()
    {
        return this.hint;
    }

    public void SetHint(string? value)
    {
        this.hint = value;
    }

    public string? GetNote()
    {
        return this.note;
    }

    public void SetNote(string? value)
    {
        this.note = value;
    }

    /// <summary>
    /// Whether the server's policy lets this user authorize the connector, for the space or for himself: the
    /// policy's CanAuthorizePerSpace and CanAuthorizePerUser, which DataConnectorRepositoryManager.ToDesktopPolicy
    /// stores as IsTemplate and IsDefault. The OneDrive capsule editor enables its Authorize and Reset buttons on it.
    /// </summary>
    public bool CanAuthorize()
    {
        // Both presets set both flags false, so a fresh preset returns false until a setter
        // changes one of them.
        return this.isTemplate || this.isDefault;
    }

    /// <summary>
    /// Engine scope with default kind and default mode, and the token is saved.
    /// </summary>
    public static CredentialSettings CreateDefault()
    {
        var settings = new CredentialSettings();
        settings.SetScope(ConnectorCredentialScope.Engine);
        settings.SetKind(CredentialKind.Default);
        settings.SetMode(CredentialMode.Default);
        settings.SetSaveToken(true);
        settings.SetIsTemplate(false);
        settings.SetIsDefault(false);
        return settings;
    }

    /// <summary>
    /// Same as CreateDefault, except that the mode prompts and the token is not saved.
    /// </summary>
    public static CredentialSettings CreateAlternate()
    {
        var settings = new CredentialSettings();
        settings.SetScope(ConnectorCredentialScope.Engine);
        settings.SetKind(CredentialKind.Default);
        settings.SetMode(CredentialMode.Prompt);
        settings.SetSaveToken(false);
        settings.SetIsTemplate(false);
        settings.SetIsDefault(false);
        return settings;
    }
}
