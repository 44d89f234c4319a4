/*
 * Disposable unit of work over the configuration database, exposing the two repositories as
 * properties and ending with Commit, CommitAsync or Rollback.
 */
namespace Morph.Server.FSLogic.DbEntities {
    
    using Microsoft.FSharp.Core;
    
    
    [Microsoft.FSharp.Core.InterfaceAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IConfigurationsDbScope : System.IDisposable {
        
        IDynamicLicenseAssignmentsRepository DynamicLicenseAssignmentsRepository { get; }
        
        IStorageVersionsRepository StorageVersionsRepository { get; }
        
        void Commit();
        
        /// <summary>
        /// Task-returning form of Commit for asynchronous callers.
        /// </summary>
        System.Threading.Tasks.Task CommitAsync();
        
        void Rollback();
    }
}
