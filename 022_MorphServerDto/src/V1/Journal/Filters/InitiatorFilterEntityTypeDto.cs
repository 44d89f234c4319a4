/*
 * Kinds of initiator a journal entry can be filtered by.
 */
namespace Morph.Server.Dto.V1.Journal.Filters
{
    public enum InitiatorFilterEntityTypeDto
    {
        WebUser = 0,
        DesktopUser = 1,
        Scheduler = 2,
        APICall = 3,
        Administrator = 4
    }
}
