/*
 * Marks a mail folder as either the inbox or another folder.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller
{
    public enum FolderKindDto
    {
        Inbox,
        Other
    }
}
