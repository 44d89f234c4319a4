/*
 * Adds a space name to EventBaseWithContext and keeps it in an internal field; EventSource stays
 * abstract, so concrete subclasses must still supply it.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract class EventBaseWithContextInSpace : EventBaseWithContext
    {
        internal string spaceName;

        /// <summary>
        /// Leaves spaceName null, because no other step in this constructor sets it.
        /// </summary>
        protected EventBaseWithContextInSpace()
        {
        }

        protected EventBaseWithContextInSpace(string eventName, string eventCategory, InitiatorContext initiatorContext, string spaceName)
            : base(eventName, eventCategory, initiatorContext)
        {
            this.spaceName = spaceName;
        }
    }
}
