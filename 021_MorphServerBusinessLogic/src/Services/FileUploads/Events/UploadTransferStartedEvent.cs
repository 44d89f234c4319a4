/*
 * An event scoped to a space, named "upload.transfer.started" under "computation.events", carrying
 * the initiator's context and the system-default event source.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileUploads.Events;

public class UploadTransferStartedEvent : EventBaseWithContextInSpace
{
    public override EventSourceType EventSource { get; } = EventSourceType.SystemDefault();
    
    public UploadTransferStartedEvent(string spaceName, InitiatorContext initiatorContext)
        : base("upload.transfer.started", "computation.events", initiatorContext, spaceName)
    {
    }
}
