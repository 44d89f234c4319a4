/*
 * An event scoped to a space, named "upload.quarantine.started" under "computation.events",
 * carrying the initiator's context and the system-default event source.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileUploads.Events;

public class QuarantineStartedEvent : EventBaseWithContextInSpace
{
    public override EventSourceType EventSource { get; } = EventSourceType.SystemDefault();
    
    public QuarantineStartedEvent(string spaceName, InitiatorContext initiatorContext)
        : base("upload.quarantine.started", "computation.events", initiatorContext, spaceName)
    {
    }
}
