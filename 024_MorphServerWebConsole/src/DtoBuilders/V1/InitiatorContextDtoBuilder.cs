/*
 * Builds InitiatorContextDto values from a serialized initiator section. The overload that takes a
 * live InitiatorContext serializes it first with InitiatorSectionSerializer and then calls the
 * section overload, so both paths share one field mapping. A null section throws
 * ArgumentNullException.
 */
using System;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Events;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class InitiatorContextDtoBuilder
    {
        public static InitiatorContextDto ToDto(SerializedInitiatorContextSection initiatorContextSection)
        {
            if (initiatorContextSection == null) throw new ArgumentNullException(nameof(initiatorContextSection));
            return new InitiatorContextDto
            {
                AuthenticationType = initiatorContextSection.AuthenticationType,
                InitiatorDetail = initiatorContextSection.InitiatorDetail,
                InitiatorType = initiatorContextSection.InitiatorType,
                InitiatorSubType = initiatorContextSection.InitiatorSubtype,
                Role = initiatorContextSection.UserRole.AsNullableString(),
                IP = initiatorContextSection.InitiatorIPAddr.AsNullableString(),
            };
        }

        public static InitiatorContextDto ToDto(InitiatorContext initiatorContext)
        {
            return ToDto(InitiatorSectionSerializer.Serialize(initiatorContext));
        }
    }
}
