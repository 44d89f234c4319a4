/*
 * Declares storage operations on advanced space license assignment entities: listing them by usage
 * timeline, adding one from a consumer-space request, updating and deleting.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;


#nullable disable
namespace Morph.Server.FSLogic.Interfaces;
/// <summary>
/// DB conext abstraction, provides access to database
/// </summary>
public interface IDynamicAdvancedSpaceLicenseAssignmentsRepository
{
    AdvancedSpaceLicenseAssignmentEntity[] GetAllByUsageTimeline();
    /// <summary>
    /// The row version is an optional value here, while the request-based Update overload requires
    /// a rowVersion.
    /// </summary>
    void Delete(Guid id, FSharpOption<Guid> rowVersion);
    AdvancedSpaceLicenseAssignmentEntity Add(AddConsumerSpaceRequest data);
    AdvancedSpaceLicenseAssignmentEntity Update(AdvancedSpaceLicenseAssignmentEntity entity);
    AdvancedSpaceLicenseAssignmentEntity Update(Guid id, Guid rowVersion, UpdateAdvancedSpaceDbDataRequest data);
}
