/*
 * Converts a device authentication ticket into its DTO, turning durations into whole seconds at
 * call time. The int casts truncate, so 90.7 seconds left gives 90, and an already expired ticket
 * gives 0 rather than a negative value.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.SignIn
{
    using System;
    using Morph.Server.Dto.V1.Auth;
    using Morph.Server.FSLogic.Models.UserSignIn;

    public static class ExternalAuthDtoBuilder
    {
        public static DeviceAuthTicketDto ToDto(DeviceAuthTicket ticket)
        {
            return new DeviceAuthTicketDto()
            {
                TicketId = ticket.TicketId,
                AuthUrl = ticket.AuthUrl,
                PollingIntervalSec = (int)ticket.PollingInterval.TotalSeconds,
                ExpiresInSec = Math.Max(0, (int)(ticket.ExpiresAtUtc - DateTime.UtcNow).TotalSeconds)
            };
        }
    }
}
