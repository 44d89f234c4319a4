/*
 * Builds login list DTOs from user login entities. ToDto wraps the array that ToDtoArray produces,
 * and ToDtoArray calls ToDtoItem once per entity. Each item takes its state and signature flag
 * from UserLoginStateDtoBuilder. It takes its identity provider definition from the resolver
 * passed down the chain, looked up by the entity's IdPId.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement;
using IdPInterfaces = Morph.Server.FSLogic.Interfaces.IdP;
using Model = Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.FSContracts;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserLogins;

public static class UserLoginsListDtoBuilder
{
    public static Dtos.UserLogins.UserLoginsListItemDto[] ToDtoArray(Model.UserLoginEntity[] userLoginEntities, IdPInterfaces.IIdPDefinitionResolver idPDefinitionResolver)
    {
        if (userLoginEntities is null)
        {
            throw new ArgumentNullException(nameof(userLoginEntities));
        }
        if (idPDefinitionResolver is null)
        {
            throw new ArgumentNullException(nameof(idPDefinitionResolver));
        }
        // The output keeps the input order, and an empty input array gives an empty array. A null
        // entry in the array makes ToDtoItem throw ArgumentNullException, which aborts the whole
        // conversion.
        return userLoginEntities
            .Select(x => ToDtoItem(x, idPDefinitionResolver))
            .ToArray();
    }

    /// <summary>
    /// Repeating the null checks here makes the exception name this method's parameters before the
    /// call is delegated to ToDtoArray.
    /// </summary>
    public static Dtos.UserLogins.UserLoginsListDto ToDto(Model.UserLoginEntity[] userLoginEntities, IdPInterfaces.IIdPDefinitionResolver idPDefinitionResolver)
    {
        if (userLoginEntities is null)
        {
            throw new ArgumentNullException(nameof(userLoginEntities));
        }

        if (idPDefinitionResolver is null)
        {
            throw new ArgumentNullException(nameof(idPDefinitionResolver));
        }

        return new Dtos.UserLogins.UserLoginsListDto
        {
            Values = ToDtoArray(userLoginEntities, idPDefinitionResolver)
        };
    }

    public static Dtos.UserLogins.UserLoginsListItemDto ToDtoItem(Model.UserLoginEntity item, IdPInterfaces.IIdPDefinitionResolver idPDefinitionResolver)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        if (idPDefinitionResolver is null)
        {
            throw new ArgumentNullException(nameof(idPDefinitionResolver));
        }

        // An Illegal login state still produces a list item; IsSignatureValid carries false so the
        // console can show it. A state case outside Illegal and Verified throws instead.
        var (dtoState, isValid) = UserLoginStateDtoBuilder.ToDto(item.UserLoginState);

        return new Dtos.UserLogins.UserLoginsListItemDto
        {
            Notes = item.Notes.NoneAsEmptyString(),
            FullyQualifiedName = item.UserPrincipalName,
            IdPDefinition = IdPDefinitionDtoBuilder.ToDto(idPDefinitionResolver.GetDefinitionOrFallbackValue(item.IdPId)),
            LastSignIn = item.LastSignIn.AsNullable(),
            UserLoginId = item.UserLoginId.AsString(),
            UserLoginState = dtoState,
            IsSignatureValid = isValid,
        };
    }
}
