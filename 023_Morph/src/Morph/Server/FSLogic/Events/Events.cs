/*
 * Defines two serializable event types that hand out internal fields through getter-only
 * properties. One is a sealed task failure event that carries an array of errors and the initiator
 * context of the sender. The other is an abstract base for space file events, whose overridden
 * EventSource returns its stored source. Properties return fields unchanged, null included.
 */
using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    [Serializable]
    [Microsoft.FSharp.Core.SealedAttribute]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed partial class TaskFailedEvent : TaskEventBase
    {
        /// <summary>
        /// Errors returns this same array reference without a copy, so callers can change its
        /// elements.
        /// </summary>
        internal MorphError[] errors;

        internal InitiatorContext senderContext;

        public MorphError[] Errors
        {
            get
            {
                return this.errors;
            }
        }

        public InitiatorContext SenderContext
        {
            get
            {
                return this.senderContext;
            }
        }
    }

    [Serializable]
    [Microsoft.FSharp.Core.AbstractClassAttribute]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract partial class SpaceFilesBaseEvent : UserActionsSpaceRelatedEvent
    {
        /// <summary>
        /// Assigned only through the internal field, since the EventSource override has no setter.
        /// </summary>
        internal EventSourceType eventSource;

        public override EventSourceType EventSource
        {
            get
            {
                return this.eventSource;
            }
        }
    }
}
