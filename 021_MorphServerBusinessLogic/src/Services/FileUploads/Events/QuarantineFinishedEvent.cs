/*
 * An event scoped to a space, named "upload.quarantine.finished" under "computation.events",
 * carrying the initiator's context and the system-default event source.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileUploads.Events;

public class QuarantineFinishedEvent : EventBaseWithContextInSpace
{
    public override EventSourceType EventSource { get; } = EventSourceType.SystemDefault();
    
    public QuarantineFinishedEvent(string spaceName, InitiatorContext initiatorContext)
        : base("upload.quarantine.finished", "computation.events", initiatorContext, spaceName)
    {
    }
}
