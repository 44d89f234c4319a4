/*
 * Maps the consumer-space regular-users access mode between its model and DTO forms by member
 * name, so both sides must use the same names.
 */
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class ConsumerSpaceRegularUsersAccessModeDtoSerializer
    {
        public static ConsumerSpaceRegularUsersAccessModeDto ToDto(
            Morph.Server.FSLogic.Models.ConsumerSpaceRegularUsersAccessMode
                consumerSpaceRegularUsersAccessMode)
        {
            // Enum.Parse throws when the model's string matches no DTO member, and this overload
            // compares names case-sensitively.
            return (ConsumerSpaceRegularUsersAccessModeDto) System.Enum.Parse(
                typeof(ConsumerSpaceRegularUsersAccessModeDto),
                consumerSpaceRegularUsersAccessMode.AsString());
        }

        public static Morph.Server.FSLogic.Models.ConsumerSpaceRegularUsersAccessMode ToModel(
            ConsumerSpaceRegularUsersAccessModeDto dto)
        {
            // dto.ToString() gives the member name, or the number for an undefined value, which
            // NewFromString then receives.
            return ConsumerSpaceRegularUsersAccessMode.NewFromString(dto.ToString());
        }
    }
}
