/*
 * Contract for a configuration database: CreateScope hands out an IConfigurationsDbScope, the
 * disposable unit through which repositories, commits and rollbacks are reached.
 */
namespace Morph.Server.FSLogic.DbEntities {
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    
    
    /// Interface to a generic configuration database
    [Microsoft.FSharp.Core.InterfaceAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IConfigurationsDbContext {
        
        IConfigurationsDbScope CreateScope();
        
        void Init();
    }
}
