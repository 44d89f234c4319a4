/*
 * Adapts the option-returning TryGetFor on the providers manager to the bool-plus-out-parameter
 * pattern; when no provider matches, the out value is default.
 */
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP;

public static class IdPExtensions
{
	public static bool TryGetFor<T>(this IIdPIntegrationProvidersManager manager, IdPId idpId, 
		out T idP) where T : IIdPIntegration
	{
		var option = manager.TryGetFor<T>(idpId);
		idP = option.IsSome() ? option.Value : default(T)!;
		return option.IsSome();
	}

	public static bool TryGetFor(this IIdPIntegrationProvidersManager manager, IdPId idpId,
		out IIdPIntegration idP) => manager.TryGetFor<IIdPIntegration>(idpId, out idP);
}
