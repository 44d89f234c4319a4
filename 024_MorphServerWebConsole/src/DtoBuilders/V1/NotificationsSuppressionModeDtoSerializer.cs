/*
 * Converts notification suppression modes between the domain model and the DTO enum by their
 * string names. Both directions depend on the enum member names matching the model's string forms.
 */
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models.Spaces;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class NotificationsSuppressionModeDtoSerializer
    {
        public static NotificationsSuppressionModeDto ToDto(NotificationsSuppression notificationsSuppression)
        {
            // Enum.Parse is case-sensitive by default, and it throws if the model's string matches
            // no DTO member name.
            return (NotificationsSuppressionModeDto)Enum.Parse(typeof(NotificationsSuppressionModeDto), notificationsSuppression.AsString());
        }

        public static NotificationsSuppression ToModel(NotificationsSuppressionModeDto model)
        {
            return NotificationsSuppression.NewFromString(model.ToString());
        }
    }
}
