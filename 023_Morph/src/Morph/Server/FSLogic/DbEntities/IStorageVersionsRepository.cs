/*
 * Looks up a StorageVersionDbEntity by its name and returns an F# option, so callers must handle
 * an absent name explicitly.
 */
namespace Morph.Server.FSLogic.DbEntities {
    [Microsoft.FSharp.Core.InterfaceAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IStorageVersionsRepository {
        
        Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.DynamicLicenses.StorageVersionDbEntity> GetByName(string name);
    }
}
