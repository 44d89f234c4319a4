/*
 * Turns a role row from the identities database into a RoleEntity. The row's columns go into a
 * RoleSignatureBuilder keyed with the caller's validation key, and the result is checked against
 * the stored Signature column. That outcome does not stop mapping; it is recorded as the entity
 * state. The other columns are parsed into typed values, and the permissions XML is handed to the
 * injected configuration reader.
 */
using Morph.FSContracts;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using EntityState = Morph.Server.FSLogic.Models.UserPermissions.EntityState;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public class RoleMapper
    {
        /// <summary>
        /// Injected reader that parses the RolePermissionsXml column for every role this mapper
        /// builds.
        /// </summary>
        internal readonly ISpaceRolePermissionsConfigurationReader spaceRolePermissionsConfigurationReader;

        public RoleMapper(ISpaceRolePermissionsConfigurationReader spaceRolePermissionsConfigurationReader)
        {
            this.spaceRolePermissionsConfigurationReader = spaceRolePermissionsConfigurationReader;
        }

        public RoleEntity mapEntity(byte[] validationKey, SqlEntity identity)
        {
            var columns = (IColumnHolder)identity;
            var builder =
                new RoleSignatureBuilder(validationKey).FillFields(identity);

            var signVerified =
                builder.IsSignatureValid(columns.GetColumn<string>("Signature"));

            var roleId = RoleId.FromString(columns.GetColumn<string>("RoleId"));

            var roleType =
                RoleType.FromDbString(columns.GetColumn<string>("RoleType"));
            var roleKind =
                RoleKind.FromDbString(columns.GetColumn<string>("RoleKind"));

            // The scope is built from two columns together, Scope and ResourceId, so both must be
            // read even for one scope value.
            var roleScope =
                RoleScope.FromDbString(columns.GetColumn<string>("Scope"),
                                       columns.GetColumn<string>("ResourceId"));
            SpaceRolePermissionsConfiguration permissions =
                spaceRolePermissionsConfigurationReader.FromStringSafe(columns.GetColumn<string>("RolePermissionsXml"));

            var roleVersion =
                DocumentVersion.FromString(columns.GetColumn<string>("DocumentRev"));

            // LastUpdated is stored as Unix milliseconds and is converted to a date here.
            var lastUpdated =
                DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("LastUpdated"));

            // A row whose signature does not match is still returned, not rejected.
            // EntityState.Illegal lets callers tell it apart from a Verified row.
            var entityState = signVerified
                ? EntityState.Verified
                : EntityState.Illegal;

            return new RoleEntity(roleId,
                           columns.GetColumn<string>("RoleName"),
                           columns.GetColumn<string>("RoleNameNormalized"),
                           roleType,
                           roleKind,
                           roleScope,
                           permissions,
                           roleVersion,
                           lastUpdated,
                           columns.GetColumnOption<string>("Notes"),
                           entityState);
        }
    }
}
