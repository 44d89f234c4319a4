/*
 * Converts between Active Directory settings shapes: a handle string into a save request, stored
 * settings into an outgoing DTO, and an update request into the model. ToSaveRequest reverses the
 * handle that the controller's ValidateSettings encodes.
 */
using System;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Settings;
using Morph.Server.WebConsole.Models;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class ActiveDirectorySettingsDtoBuilder
    {
        public static SaveActiveDirectorySettingsRequest ToSaveRequest(string handleString, IHandleEncoder handleEncoder)
        {
            // A blank handle yields an empty request with HasData left at its default, so a caller
            // can tell that nothing was validated.
            if (string.IsNullOrWhiteSpace(handleString)) return new SaveActiveDirectorySettingsRequest();

            // The decoded DTO includes the password. Decode failures are not caught here and reach
            // the caller.
            var request = handleEncoder.DecodeHandle<ActiveDirectoryValidateSettingsRequestDto>(new Handle(handleString));

            return new SaveActiveDirectorySettingsRequest
                {
                    HasData = true,
                    Server = request.Server,
                    UserLogin = request.UserLogin,
                    Password = request.Password,
                };
        }

        public static ActiveDirectorySettingsNestedDto ToDto(ActiveDirectoryConnectionSettings activeDirectoryConnectionSettings)
        {
            return new ActiveDirectorySettingsNestedDto
                {
                    IsPasswordSet = !string.IsNullOrWhiteSpace(activeDirectoryConnectionSettings.Password),
                    Server = activeDirectoryConnectionSettings.Server,
                    UserLogin = activeDirectoryConnectionSettings.UserLogin,
                };
        }

        internal static ActiveDirectoryConnectionSettings ToModel(ActiveDirectorySettingsUpdateRequestDto requestDto)
        {
            // Without this check, the property reads below would throw a less descriptive
            // exception.
            if (requestDto == null) throw new ArgumentNullException("requestDto");

            return new ActiveDirectoryConnectionSettings
                {
                    Password = requestDto.NewUserPassword,
                    Server = requestDto.Server,
                    UserLogin = requestDto.UserLogin,
                };
        }
    }
}
