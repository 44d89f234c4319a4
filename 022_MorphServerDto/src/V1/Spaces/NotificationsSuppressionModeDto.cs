namespace Morph.Server.Dto.V1.Spaces;

public enum NotificationsSuppressionModeDto
{
    NoSuppression,
    RepetitiveErrorsSuppression
}
