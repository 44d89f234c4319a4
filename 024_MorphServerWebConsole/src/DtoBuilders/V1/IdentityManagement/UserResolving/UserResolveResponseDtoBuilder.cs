/*
 * Builds the response for resolving a user. A match is either an internal user account or an
 * identity from an external identity provider. Each factory method fills exactly one of
 * ResolvedUserAccount and ResolvedExtIdentity and leaves the other at its default. The caller
 * picks the method that matches what was found, and a null input throws ArgumentNullException.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement.UsersResolve;
using Model = Morph.Server.FSLogic.Models;
using Morph.FSContracts;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserResolving;

public static class UserResolveResponseDtoBuilder
{
    public static Dtos.UserResolveResponseDto ResolvedUserAccount(Model.IdentitiesEntities.UserAccountEntity userAccountEntity)
    {
        if (userAccountEntity is null)
        {
            throw new ArgumentNullException(nameof(userAccountEntity));
        }

        // The account fields match the auto-suggest item: email becomes an empty string when
        // absent, and the full name stays nullable.
        return new Dtos.UserResolveResponseDto
        {
            ResolvedUserAccount = new Dtos.ResolvedUserAccountDto
            {
                Email = userAccountEntity.Email.NoneAsEmptyString(),
                UserName = userAccountEntity.UserName.AsString(),
                FullName = userAccountEntity.FullName.AsNullableString(),
                UserId = userAccountEntity.UserId.AsString()
            }
        };
    }

    public static Dtos.UserResolveResponseDto ResolvedExtIdentity(Model.IdPExtUser idPExtUser)
    {
        if (idPExtUser is null)
        {
            throw new ArgumentNullException(nameof(idPExtUser));
        }

        // The external identity is described by its fully qualified name and its provider
        // definition. No user id or email is attached.
        return new Dtos.UserResolveResponseDto
        {
            ResolvedExtIdentity = new Dto.V1.IdentityManagement.ResolvedExtIdentityDto
            {
                FullyQualifiedName = idPExtUser.FullyQualifiedName,
                IdPDefinition = IdPDefinitionDtoBuilder.ToDto(idPExtUser.IdPDefinition),
            }
        };
    }
}
