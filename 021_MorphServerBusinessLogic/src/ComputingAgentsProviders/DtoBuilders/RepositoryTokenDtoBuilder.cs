/*
 * Converts repository caching details to and from the RPC token DTO and derives credential
 * resolution scopes from either side. A scope is a kind plus an optional user account id. The id
 * is an F# option on the model and a plain string on the DTO, where an empty string is treated as
 * no id. Any kind other than ForUser folds into SharedOnly.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using Dto = Morph.AgentContracts.RPCModels.RepositoryTokenDto;
using Model = Morph.Server.FSLogic.Models.RepositoryCachingDetails;

public static class RepositoryTokenDtoBuilder
{
    public static Model ToModel(Dto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);

        var kind = dto.ResolutionScopeKind == Morph.AgentContracts.RPCModels.ResolutionScopeKindDto.ForUser
            ? Morph.Server.FSLogic.Models.RepositoryCachingScopeKind.ForUser
            : Morph.Server.FSLogic.Models.RepositoryCachingScopeKind.SharedOnly;
        // The id is kept only for ForUser with a non-empty id. ForUser with an empty id keeps kind
        // ForUser but gets None, unlike WithScope and ToResolutionScope, which collapse that case
        // to SharedOnly.
        Microsoft.FSharp.Core.FSharpOption<string> userAccountId =
            kind == Morph.Server.FSLogic.Models.RepositoryCachingScopeKind.ForUser
            && !string.IsNullOrEmpty(dto.ResolutionUserAccountId)
                ? Microsoft.FSharp.Core.FSharpOption<string>.Some(dto.ResolutionUserAccountId)
                : Microsoft.FSharp.Core.FSharpOption<string>.None;

        return new Model(
            lastUpdated: dto.LastUpdated,
            repositoryPath: dto.RepositoryPath,
            spaceName: dto.SpaceName,
            scopeKind: kind,
            userAccountId: userAccountId);
    }

    public static Dto ToDto(Model model)
    {
        ArgumentNullException.ThrowIfNull(model);

        // None is written as an empty string, which ToModel reads back as None, so an absent id
        // survives a round trip.
        return new Dto
        {
            LastUpdated = model.LastUpdated,
            RepositoryPath = model.RepositoryPath,
            SpaceName = model.SpaceName,
            ResolutionScopeKind = model.ScopeKind == Morph.Server.FSLogic.Models.RepositoryCachingScopeKind.ForUser
                ? Morph.AgentContracts.RPCModels.ResolutionScopeKindDto.ForUser
                : Morph.AgentContracts.RPCModels.ResolutionScopeKindDto.SharedOnly,
            ResolutionUserAccountId = Microsoft.FSharp.Core.FSharpOption<string>.get_IsSome(model.UserAccountId)
                ? model.UserAccountId.Value
                : string.Empty,
        };
    }

    /// <summary>
    /// Reuses the timestamp, path and space name from the given details and replaces only the
    /// scope. A ForUser scope with an empty id, or any other kind, yields SharedOnly with no id.
    /// </summary>
    public static Model WithScope(Model sharedDetails, Morph.Server.BusinessLogic.Capsules.CredentialResolutionScope scope)
    {
        ArgumentNullException.ThrowIfNull(sharedDetails);
        ArgumentNullException.ThrowIfNull(scope);

        if (scope.Kind != Morph.Server.BusinessLogic.Capsules.CredentialResolutionScopeKind.ForUser
            || string.IsNullOrEmpty(scope.UserAccountId))
        {
            return new Model(
                sharedDetails.LastUpdated,
                sharedDetails.RepositoryPath,
                sharedDetails.SpaceName,
                Morph.Server.FSLogic.Models.RepositoryCachingScopeKind.SharedOnly,
                Microsoft.FSharp.Core.FSharpOption<string>.None);
        }

        return new Model(
            sharedDetails.LastUpdated,
            sharedDetails.RepositoryPath,
            sharedDetails.SpaceName,
            Morph.Server.FSLogic.Models.RepositoryCachingScopeKind.ForUser,
            Microsoft.FSharp.Core.FSharpOption<string>.Some(scope.UserAccountId));
    }

    public static Morph.Server.BusinessLogic.Capsules.CredentialResolutionScope ToResolutionScope(Dto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);

        // Follows the same collapse rule as WithScope, so a DTO with kind ForUser and id ""
        // resolves to SharedOnly.
        if (dto.ResolutionScopeKind != Morph.AgentContracts.RPCModels.ResolutionScopeKindDto.ForUser
            || string.IsNullOrEmpty(dto.ResolutionUserAccountId))
        {
            return Morph.Server.BusinessLogic.Capsules.CredentialResolutionScope.SharedOnly();
        }

        return Morph.Server.BusinessLogic.Capsules.CredentialResolutionScope.ForUser(dto.ResolutionUserAccountId);
    }
}
