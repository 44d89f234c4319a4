/*
 * Maps user account states between the API DTO and the model in both directions. Only Active and
 * Suspended are supported; any other value throws NotSupportedException.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement
{
    using System;
    using Morph.Server.Dto.V1.IdentityManagement;
    using Morph.Server.FSLogic.Models;

    public static class UserAccountStateDtoBuilder
    {
        public static UserAccountState ToModel(UserAccountStateDto dto)
        {
            while (true)
            {
                if (dto == UserAccountStateDto.Suspended) return UserAccountState.Suspended;
                if (dto == UserAccountStateDto.Active) return UserAccountState.Active;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Unwraps the validatable state. An Illegal wrapper yields its inner state with
        /// isIntegrityVerified false, and a Verified wrapper yields it with true, so callers still
        /// receive the state of an account whose integrity check failed.
        /// </summary>
        public static (UserAccountStateDto dto, bool isIntegrityVerified) ToDto(UserAccountValidatableState model)
        {
            if (model is UserAccountValidatableState.Illegal illegal) return (ToIntDto(illegal.Item), false);
            if (model is UserAccountValidatableState.Verified verified) return (ToIntDto(verified.Item), true);

            throw new NotSupportedException();
        }

        private static UserAccountStateDto ToIntDto(UserAccountState loginState)
        {
            UserAccountState s = loginState;
            while (true)
            {
                if (s.IsActive) return UserAccountStateDto.Active;
                if (s.IsSuspended) return UserAccountStateDto.Suspended;
                throw new NotSupportedException();
            }
        }
    }
}
