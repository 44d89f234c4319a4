/*
 * Holds the state of an IEventBusPipe implementation: a service name and the IEventBusService it
 * is bound to, both internal to the assembly.
 */
namespace Morph.Server.FSLogic.Events {
    using System;
    using Morph.Scheduler;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    
    
    /// Pipe used by the event bus logger
    [System.Serializable()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class EventBusPipe : IEventBusPipe {
        internal string serviceName;

        internal IEventBusService eventBusService;
    }
}
