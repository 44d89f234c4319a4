/*
 * Single-method contract that accepts EventBase instances through EnqueueEvent, which returns
 * nothing to the caller.
 */
namespace Morph.Server.FSLogic.Events {
    using Microsoft.FSharp.Core;
    
    
    [Microsoft.FSharp.Core.InterfaceAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IEventBusService {
        
        void EnqueueEvent(EventBase evnt);
    }
}
