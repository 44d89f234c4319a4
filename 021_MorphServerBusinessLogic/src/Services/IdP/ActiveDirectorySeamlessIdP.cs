/*
 * Resolves Active Directory users and groups by their fully qualified names for an
 * identity-provider integration. Each lookup goes to the injected directory search service, along
 * with the connection settings kept since construction. A found directory object is mapped to an
 * IdPExtUser or IdPExtGroup tagged with a definition built once in the constructor, and a null
 * lookup result becomes an empty option. Both lookups run synchronously and return a task that is
 * already completed.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.WindowsIdentities;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.IdP;

public class ActiveDirectorySeamlessIdP : ConfigurableIdPBase<ActiveDirectoryConnectionSettings>
{
	private readonly IActiveDirectorySearchService _directorySearchService;
	private readonly ActiveDirectoryConnectionSettings _settings;
	private readonly IdPIdDefinition _definition;
	public override IdPFormFieldConfiguration[] GroupFields { get; } = 
	{
		new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.GroupPrincipalName, "AD Group name", "DOMAIN\\GROUP", "Must be unique. Can't be edited later")
	};
	public override IdPFormFieldConfiguration[] UserFields { get; } = 
	{
		new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.UserPrincipalName, "AD User name", "DOMAIN\\USER NAME", "Must be unique. Can't be edited later")
	};
	public bool AllowOnSigninScreen { get; } = true;
	public bool AllowOnUserLogins { get; } = true;

	public ActiveDirectorySeamlessIdP(
		IActiveDirectorySearchService directorySearchService,
		ActiveDirectoryConnectionSettings settings) : base(settings)
	{
		_directorySearchService = directorySearchService ?? throw new ArgumentNullException(nameof(directorySearchService));
		_settings = settings ?? throw new ArgumentNullException(nameof(settings));
		// The definition combines the fixed ADSeamless id and type with the configured name, and
		// every user and group this instance returns shares it.
		_definition = new IdPIdDefinition(WellKnownIdPId.ADSeamless, IdPType.ADSeamless, settings.Name);
	}

	public override bool CanResolveUser => true;
	public override bool CanResolveGroup => true;
	public override bool CanKeepLongSession => true;
	public FSharpOption<string> SigninScreenVisibleName => _settings.Name.SomeIfNotNull();

	public override Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
	{
		var adUser = _directorySearchService.ResolveUserByFqn(fullyQualifiedName, _settings);
		if (adUser != null)
		{
			// The SID becomes the strict object id, while the fully qualified name serves as both
			// the display-level qualified name and the deferred id.
			return Task.FromResult(new IdPExtUser(
				_definition,
				StrictIdPObjectId.FromString(adUser.Sid),
				adUser.FullName,
				adUser.FullyQualifiedName, 
				DeferredIdPObjectId.FromStringAsOption(adUser.FullyQualifiedName)
			).SomeIfNotNull());
		}
		// When the directory returns null, the caller gets None rather than an exception.
		return Task.FromResult(FSharpOption<IdPExtUser>.None);
	}

	public override Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
	{
		var adGroup = _directorySearchService.ResolveGroupByFqn(fullyQualifiedName, _settings);
		// Groups map the same way as users but carry no deferred id.
		if (adGroup != null)
		{
			return Task.FromResult(new IdPExtGroup(
				_definition,
				StrictIdPObjectId.FromString(adGroup.Sid),
				adGroup.Name,
				adGroup.FullyQualifiedName
			).SomeIfNotNull());
		}
		return Task.FromResult(FSharpOption<IdPExtGroup>.None);
	}
}
