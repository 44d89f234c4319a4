/*
 * Turns a user account reference, either plain or wrapped in an F# option, into a DTO holding the
 * user name and id as strings. Both overloads decode the reference into its name and id parts in
 * the same way.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;

using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.FSLogic.Models;

using Microsoft.FSharp.Core;

using static Morph.FSContracts.OptionExt;

public static class UserAccountRefDtoBuilder
{
    public static UserAccountRefDto ToDto(UserAccountRef userAccountRef)
    {
        if (userAccountRef == null)
        {
            throw new ArgumentNullException(nameof(userAccountRef));
        }

        (UserName userName, UserId userId) = userAccountRef.Decode();

        return new UserAccountRefDto()
        {
            UserName = userName.AsString(),
            UserId = userId.AsString(),
        };
    }

    public static UserAccountRefDto ToDto(FSharpOption<UserAccountRef> userAccountRef)
    {
        // An absent option yields a null DTO instead of throwing, whereas the plain overload
        // rejects null with ArgumentNullException.
        if (userAccountRef.IsNone())
        {
            return null!;
        }

        (UserName userName, UserId userId) = userAccountRef.Value.Decode();

        return new UserAccountRefDto()
        {
            UserName = userName.AsString(),
            UserId = userId.AsString(),
        };
    }
}
