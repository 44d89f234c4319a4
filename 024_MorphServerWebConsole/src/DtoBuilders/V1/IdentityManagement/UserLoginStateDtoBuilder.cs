/*
 * Maps a login state, which arrives wrapped in a validation case, to a pair of values: the enabled
 * or disabled DTO value, and a flag. The flag is true for the Verified case and false for Illegal.
 * Any other case throws NotSupportedException, and so does an inner state that is neither enabled
 * nor disabled.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement;
using Model = Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement;

/// <summary>
/// User login state to dto conversion logic.
/// </summary>
public static class UserLoginStateDtoBuilder
{
    public static (Dtos.UserLoginStateDto, bool) ToDto(Model.UserLoginValidatableState model)
    {
        return model switch
        {
            Model.UserLoginValidatableState.Illegal state => (ToIntDto(state.Item), false),
            Model.UserLoginValidatableState.Verified state => (ToIntDto(state.Item), true),
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// Enabled is checked first, so if a state reports both flags it maps to Enabled.
    /// </summary>
    private static Dtos.UserLoginStateDto ToIntDto(Model.UserLoginState loginState)
    {
        if (loginState.IsEnabled)
        {
            return Dtos.UserLoginStateDto.Enabled;
        }
        if (loginState.IsDisabled)
        {
            return Dtos.UserLoginStateDto.Disabled;
        }
        throw new NotSupportedException();
    }
}
