/*
 * Repository contract for dynamic license assignment rows: lookups return
 * DynamicLicenseAssignmentDbEntity arrays or an option, and every mutating call except the Delete
 * overloads returns an entity.
 */
namespace Morph.Server.FSLogic.DbEntities {
    using System;
    
    
    [Microsoft.FSharp.Core.InterfaceAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IDynamicLicenseAssignmentsRepository {
        
        /// <summary>
        /// The result is an F# option, so callers must handle the case where no entity matches the
        /// id.
        /// </summary>
        Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity> GetById(System.Guid id);
        
        Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity[] GetAll();
        
        Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity[] GetAllByUsageTimeline();
        
        /// <summary>
        /// This overload takes a row version alongside the id, while the other overload takes the
        /// id alone.
        /// </summary>
        void Delete(System.Guid id, System.Guid rowVersion);
        
        void Delete(System.Guid id);
        
        /// <summary>
        /// quarantinedOn is optional, so callers may pass None instead of a timestamp.
        /// </summary>
        Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity MoveToQuarantine(System.Guid id, Microsoft.FSharp.Core.FSharpOption<System.DateTime> quarantinedOn);
        
        Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity UpdateUser(System.Guid id, System.Guid rowVersion, UpdateUserDbDataRequest data);
        
        Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity AddUser(AddUserDbDataRequest data);
        
        Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity Update(Morph.Server.FSLogic.Models.DynamicLicenses.DynamicLicenseAssignmentDbEntity entity);
    }
}
