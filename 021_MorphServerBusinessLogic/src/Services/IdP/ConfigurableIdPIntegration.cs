/*
 * Base class for identity provider integrations whose enabled and configured state is read from
 * their credentials. Subclasses supply the definition, capabilities, form fields, credentials, and
 * user and group lookup.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP;

public abstract class ConfigurableIdPIntegration : IConfigurableIdPIntegration
{
    /// <summary>
    /// Starts as None; the public setter lets callers record the latest authentication result.
    /// </summary>
    public IdPAuthenticationResult LastResult { get; set; } = IdPAuthenticationResult.None;

    public bool IsEnabled => Credentials.IsEnabled;
    /// <summary>
    /// Both enabled and complete credentials are required, so complete but disabled credentials
    /// count as not configured.
    /// </summary>
    public bool IsConfigured => IsEnabled && Credentials.IsComplete;

    public abstract IdPIdDefinition IdPIdDefinition { get; }
    public abstract bool CanResolveUser { get; }
    public abstract bool CanResolveGroup { get; }
    public abstract bool CanKeepLongSession { get; }
    public abstract IdPFormFieldConfiguration[] GroupFields { get; }
    public abstract IdPFormFieldConfiguration[] UserFields { get; }
    public abstract IIdPCredentials Credentials { get; }
    public abstract Task<Microsoft.FSharp.Core.FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken);
    public abstract Task<Microsoft.FSharp.Core.FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken);

    /// <summary>
    /// Deletable by default; a subclass can override this to return false.
    /// </summary>
    public virtual bool CanBeDeleted => true;
}
