using System.Collections.Generic;
using Morph.DataConnectors;

/// <summary>
/// This fluent builder collects scope view-models and publishes them to the control in a single
/// assignment.
/// </summary>
public sealed class AccessScopeListBuilder
{
    private readonly OAuthAccessScopesControl control;
    private readonly List<AccessScopeVm> scopes = new List<AccessScopeVm>();

    private AccessScopeListBuilder(OAuthAccessScopesControl control)
    {
        this.control = control;
    }

    public static AccessScopeListBuilder Create(OAuthAccessScopesControl control)
    {
        return new AccessScopeListBuilder(control);
    }

    /// <summary>
    /// An available scope is never marked selected, and a selected scope is never marked available.
    /// The out reference gives the caller a handle to the created item.
    /// </summary>
    public AccessScopeListBuilder AddAvailableScope(out AccessScopeVm pReference, string id, string title, string description)
    {
        AccessScopeVm pLocal = new AccessScopeVm
        {
            Description = description,
            DisplayName = title,
            IsAvailable = true,
            IsSelected = false,
            ScopeId = id
        };

        scopes.Add(pLocal);
        pReference = pLocal;
        return this;
    }

    public AccessScopeListBuilder AddSelectedScope(out AccessScopeVm pReference, string id, string title, string description)
    {
        AccessScopeVm pLocal = new AccessScopeVm
        {
            Description = description,
            DisplayName = title,
            IsAvailable = false,
            IsSelected = true,
            ScopeId = id
        };

        scopes.Add(pLocal);
        pReference = pLocal;
        return this;
    }

    /// <summary>
    /// The collection is rebuilt from the list, so scopes added afterwards appear only after
    /// ApplyScopes is called again.
    /// </summary>
    public void ApplyScopes()
    {
        control.Scopes = new System.Collections.ObjectModel.ObservableCollection<AccessScopeVm>(scopes);
    }
}
