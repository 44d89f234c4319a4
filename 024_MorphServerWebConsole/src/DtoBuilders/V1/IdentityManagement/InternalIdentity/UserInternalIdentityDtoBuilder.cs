/*
 * Maps an internal identity entity to its DTO in one pass: the entity's state goes through
 * UserLoginStateDtoBuilder, then the user id, lockout and sign-in times, bad logon count and
 * last-password-setter reference are copied, with optional values turned into nullables.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.InternalIdentity;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.InternalIdentity;

public static class UserInternalIdentityDtoBuilder
{
  public static UserInternalIdentityDto ToDto(IntIdentityEntity internalIdentityEntity)
  {
    if (internalIdentityEntity is null)
    {
      throw new ArgumentNullException(nameof(internalIdentityEntity));
    }

    // The state call returns the login state and the signature flag together, so IsSignatureValid
    // and UserLoginState always describe the same state value.
    var (userLoginState, isSignatureValid) = UserLoginStateDtoBuilder.ToDto(internalIdentityEntity.State);

    UserInternalIdentityDto dto = new()
    {
      UserId = internalIdentityEntity.UserId.AsString(),
      AccountLockoutTime = internalIdentityEntity.AccountLockoutTime.AsNullable(),
      BadLogonCount = internalIdentityEntity.BadLogonCount,
      LastPasswordSet = internalIdentityEntity.LastPasswordSet.AsNullable(),
      LastSignIn = internalIdentityEntity.LastSignin.AsNullable(),
      LastPasswordSetBy = UserAccountRefDtoBuilder.ToDto(internalIdentityEntity.LastPasswordSetBy),
      UserLoginState = userLoginState,
      LastFailedSignInAttempt = internalIdentityEntity.LastFailedSigninAttempt.AsNullable(),
      IsSignatureValid = isSignatureValid
    };

    return dto;
  }
}
