/*
 * Concrete trigger types; lacking a string converter, Newtonsoft writes them as their explicit
 * numbers, with None as zero.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    public enum TriggerTypeDto
    {
        None = 0,
        FakeListener = 1,
        FakePoller = 2,
        FileEventsListener = 3,
        EmailReceivedPoller = 4,
        DbRowsAddedPoller = 5,
        WebResponseChangedPoller = 6,
        Scheduler = 7,
        DropboxPush = 8,
        SharePointPush = 9,
        SharePointListPush = 10
    }
}
