/*
 * An event scoped to a space, named "upload.transfer.finished" under "computation.events",
 * carrying the initiator's context and the system-default event source.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileUploads.Events;

public class UploadTransferFinishedEvent : EventBaseWithContextInSpace
{
    public override EventSourceType EventSource { get; } = EventSourceType.SystemDefault();
    
    public UploadTransferFinishedEvent(string spaceName, InitiatorContext initiatorContext)
        : base("upload.transfer.finished", "computation.events", initiatorContext, spaceName)
    {
    }
}
