/*
 * Converts an AdvancedSpaceLicenseAssignmentRow into its entity by delegating to the repository's
 * mapEntity. The public @this field has no constructor setting it and must be assigned before
 * Invoke.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace AuthorizationStateMachines
{
    internal static class MappingClosures
    {
        internal sealed class AdvancedSpaceLicenseAssignmentMapper : FSharpFunc<AdvancedSpaceLicenseAssignmentRow, AdvancedSpaceLicenseAssignmentEntity>
        {
            public DynamicAdvancedSpaceLicenseAssignmentsRepository @this;

            public override AdvancedSpaceLicenseAssignmentEntity Invoke(AdvancedSpaceLicenseAssignmentRow row)
            {
                return @this.mapEntity(row);
            }
        }
    }
}
