/*
 * Bundles a space, a ServerJob and a log record as internal fields for a job log event.
 */
namespace Morph.Server.FSLogic.Spaces {
    
    
    [System.Serializable()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class SpaceJobLogEventArgs {
        
        internal Morph.Server.FSLogic.Models.IServerSpace space;
        
        /// <summary>
        /// Typed as object, so readers must cast it.
        /// </summary>
        internal object logRecord;
        
        internal Morph.Server.FSLogic.Models.ServerJob job;
    }
}
