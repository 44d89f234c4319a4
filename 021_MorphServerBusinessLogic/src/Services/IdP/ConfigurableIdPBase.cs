/*
 * Holds the state shared by configurable identity-provider integrations: the credentials object
 * passed to the constructor, enabled and configured flags derived from it, and the last
 * authentication result. Subclasses supply the lookup capabilities, form fields and user and group
 * resolution.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP;

public abstract class ConfigurableIdPBase<TCredentials> : IConfigurableIdPIntegration<TCredentials>
	where TCredentials : class, IConfigurableCredentials
{
	public abstract bool CanResolveUser { get; }
	public abstract bool CanResolveGroup { get; }
	public abstract IdPFormFieldConfiguration[] UserFields { get; }
	public abstract IdPFormFieldConfiguration[] GroupFields { get; }
	public abstract Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken);

	public abstract Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken);

	public bool IsEnabled => Credentials.IsEnabled;
	/// <summary>
	/// A provider counts as configured only when it is enabled and its credentials also report
	/// themselves complete.
	/// </summary>
	public bool IsConfigured => IsEnabled && Credentials.IsComplete;
	public TCredentials Credentials { get; }
	/// <summary>
	/// A new definition is built from the credentials on each read, so it reflects their current
	/// id, type and name.
	/// </summary>
	public IdPIdDefinition IdPIdDefinition => new IdPIdDefinition(Credentials.IdPId, Credentials.Type, Credentials.Name);
	IConfigurableCredentials IConfigurableIdPIntegration.Credentials => Credentials;
	public virtual bool CanKeepLongSession => true;

	public virtual bool CanBeDeleted => true;

	public virtual bool DefersResolvingUser => false;

	/// <summary>
	/// Starts as None and changes only through UpdateLastResult.
	/// </summary>
	public IdPAuthenticationResult LastResult { get; private set; } = IdPAuthenticationResult.None;

	public void UpdateLastResult(IdPAuthenticationResult result)
	{
		this.LastResult = result;
	}

	protected ConfigurableIdPBase(TCredentials credentials)
	{
		Credentials = credentials;
	}
}
