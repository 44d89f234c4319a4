/*
 * Converts between user account entities, the DTOs sent to the web console and the content model
 * built from update requests. ToDto gives the full read view, including the signature flag, last
 * sign-in and user kind. ToUpdateDto gives only the editable fields. ToContentData goes the other
 * way: it builds the model from an incoming update request. Account state goes through
 * UserAccountStateDtoBuilder in both directions, so both directions share the same state mapping.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement.Users;
using Model = Morph.Server.FSLogic.Models;
using Morph.FSContracts;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserAccounts;

public static class UserAccountDtoBuilder
{
    public static Dto.V1.IdentityManagement.Users.UserAccountDto ToDto(Model.IdentitiesEntities.UserAccountEntity userAccountEntity)
    {
        if (userAccountEntity is null)
        {
            throw new ArgumentNullException(nameof(userAccountEntity));
        }

        // The state builder returns the DTO state together with a signature validity flag. The two
        // are split here so that each can fill its own DTO property.
        var (userAccountState, isSignatureValid) = UserAccountStateDtoBuilder.ToDto(userAccountEntity.State);

        return new Dto.V1.IdentityManagement.Users.UserAccountDto
        {
            UserAccountState = userAccountState,
            Email = userAccountEntity.Email.NoneAsEmptyString(),
            UserName = userAccountEntity.UserName.AsString(),
            FullName = userAccountEntity.FullName.AsNullableString(),
            Notes = userAccountEntity.Notes.NoneAsEmptyString(),
            UserId = userAccountEntity.UserId.AsString(),
            IsSignatureValid = isSignatureValid,
            LastSignin = userAccountEntity.LastSignIn.AsNullable(),
            UserKind = Roles.UserKindDtoBuilder.ToDto(userAccountEntity.UserKind)
        };
    }

    public static Dtos.UserAccountUpdateRequestDto ToUpdateDto(Model.IdentitiesEntities.UserAccountEntity userAccountEntity)
    {
        if (userAccountEntity is null)
        {
            throw new ArgumentNullException(nameof(userAccountEntity));
        }

        return new Dtos.UserAccountUpdateRequestDto
        {
            UserAccountState = UserAccountStateDtoBuilder.ToDto(userAccountEntity.State).Item1,
            Email = userAccountEntity.Email.NoneAsEmptyString(),
            UserName = userAccountEntity.UserName.AsString(),
            FullName = userAccountEntity.FullName.AsNullableString(),
            Notes = userAccountEntity.Notes.NoneAsEmptyString(),
        };
    }

    /// <summary>
    /// This reverses ToUpdateDto. A null DTO throws, but null fields inside it are left to
    /// UserName.FromString, SomeTrimmed and the state builder.
    /// </summary>
    public static Model.UserAccountContent ToContentData(Dtos.UserAccountUpdateRequestDto dto)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        return new Model.UserAccountContent(
            userName: Model.UserName.FromString(dto.UserName),
            fullName: dto.FullName.SomeTrimmed(),
            email: dto.Email.SomeTrimmed(),
            notes: dto.Notes.SomeTrimmed(),
            state: UserAccountStateDtoBuilder.ToModel(dto.UserAccountState));
    }
}
