/*
 * Declares storage operations on dynamic license assignment entities: lookup by id, listing,
 * adding and updating users, moving to quarantine and deletion.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;


#nullable disable
namespace Morph.Server.FSLogic.Interfaces;
/// <summary>
/// DB conext abstraction, provides access to database
/// </summary>
public interface IDynamicLicenseAssignmentsRepository
{
    /// <summary>
    /// Returns an F# option, so an id with no stored entity comes back as None.
    /// </summary>
    FSharpOption<DynamicLicenseAssignmentDbEntity> GetById(Guid id);
    DynamicLicenseAssignmentDbEntity[] GetAll();
    DynamicLicenseAssignmentDbEntity[] GetAllByUsageTimeline();
    /// <summary>
    /// Two Delete overloads exist: this one takes the row version along with the id, the next takes
    /// the id alone.
    /// </summary>
    void Delete(Guid id, Guid rowVersion);
    void Delete(Guid id);
    /// <summary>
    /// Takes an optional quarantine date and returns a DynamicLicenseAssignmentDbEntity.
    /// </summary>
    DynamicLicenseAssignmentDbEntity MoveToQuarantine(Guid id, FSharpOption<DateTime> quarantinedOn);
    DynamicLicenseAssignmentDbEntity UpdateUser(Guid id, Guid rowVersion, UpdateUserDbDataRequest data);
    DynamicLicenseAssignmentDbEntity AddUser(AddUserDbDataRequest data);
    DynamicLicenseAssignmentDbEntity Update(DynamicLicenseAssignmentDbEntity entity);
}
