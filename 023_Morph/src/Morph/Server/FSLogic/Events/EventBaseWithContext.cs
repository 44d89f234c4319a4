/*
 * Abstract event base that passes its name, category and initiator context on to
 * EventBaseWithInitiator and requires every concrete event to report its EventSource; the
 * parameterless constructor passes none of these on.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract class EventBaseWithContext : EventBaseWithInitiator
    {
        protected EventBaseWithContext()
        {
        }

        protected EventBaseWithContext(string eventName, string eventCategory, InitiatorContext initiatorContext)
            : base(eventName, eventCategory, initiatorContext)
        {
        }

        public abstract EventSourceType EventSource { get; }
    }
}
