/*
 * Logging surface over an event bus: one single-message method per level, an
 * exception-plus-message form, a multi-line form taking an explicit LogLevel, a structured
 * LogObject form, and the underlying service through EventBus.
 */
namespace Morph.Server.FSLogic.Events {
    
    using Morph.Scheduler;
    
    
    [Microsoft.FSharp.Core.InterfaceAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IEventBusPipe {
        
        IEventBusService EventBus { get; }
        
        void Info(string message);
        
        void Error(string message);
        
        void Exception(System.Exception ex, string message);
        
        void Debug(string message);
        
        void Multi(Morph.Scheduler.LogLevel level, System.Collections.Generic.IEnumerable<string> lines);
        
        void Warn(string message);
        
        void Object(Morph.Scheduler.LogObject logObject);
    }
}
