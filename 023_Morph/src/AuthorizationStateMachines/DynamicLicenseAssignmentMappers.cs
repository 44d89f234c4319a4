/*
 * Two function objects that turn a DynamicLicenseAssignmentRow into a
 * DynamicLicenseAssignmentDbEntity by calling mapEntity on the repository held in @this, and the
 * two behave identically. Neither class has a constructor that sets @this, so the field must be
 * assigned before Invoke, or the call throws a NullReferenceException.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace AuthorizationStateMachines
{
    internal static class DynamicLicenseAssignmentMappers
    {
        internal sealed class DynamicLicenseAssignmentRowMapper : FSharpFunc<DynamicLicenseAssignmentRow, DynamicLicenseAssignmentDbEntity>
        {
            public DynamicLicenseAssignmentsRepository @this;

            public override DynamicLicenseAssignmentDbEntity Invoke(DynamicLicenseAssignmentRow row)
            {
                return @this.mapEntity(row);
            }
        }

        internal sealed class DynamicLicenseAssignmentRowMapperAlt : FSharpFunc<DynamicLicenseAssignmentRow, DynamicLicenseAssignmentDbEntity>
        {
            public DynamicLicenseAssignmentsRepository @this;

            public override DynamicLicenseAssignmentDbEntity Invoke(DynamicLicenseAssignmentRow row)
            {
                return @this.mapEntity(row);
            }
        }
    }
}
