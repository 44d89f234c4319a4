/*
 * Turns a user group record into a UserGroupEntity, either straight from a SqlEntity row or from a
 * UserGroupEntityNativeRepresentation. The two methods mirror each other. Each fills a
 * UserGroupSignatureBuilder from its input and compares the result with the stored Signature. Each
 * then wraps the parsed state as Verified or Illegal by that outcome, so a mismatched record is
 * still returned rather than refused. Only the row path converts LastUpdated and CreatedOn from
 * Unix milliseconds; the native path takes them as given.
 */
using Microsoft.FSharp.Core;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Util;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public static partial class UserGroupMapper
    {
        public static Models.IdentitiesEntities.UserGroupEntity mapEntity(byte[] validationKey, SqlEntity identity)
        {
            // The cast gives typed column access. Nullable columns are read with GetColumnOption
            // and come back as F# options, which are null when the value is absent.
            var columns = (IColumnHolder)identity;
            var builder =
                new UserGroupSignatureBuilder(validationKey).FillFields(identity);

            var signVerified =
                builder.IsSignatureValid(columns.GetColumn<string>("Signature"));

            var state = UserGroupState.FromDbString(columns.GetColumn<string>("State"));

            var validatableState = signVerified
                ? UserGroupValidatableState.NewVerified(state)
                : UserGroupValidatableState.NewIllegal(state);

            var linkedByUserId = columns.GetColumnOption<string>("LinkedByUserId");
            var linkedByUserName = columns.GetColumnOption<string>("LinkedByUserName");
            // The linking user is recorded only when both LinkedByUserId and LinkedByUserName are
            // present; if either is None, the reference is None. When both exist,
            // UserAccountRef.TryBuildSafe makes the decision and itself returns an option.
            var linkedUserRef =
                linkedByUserId != null && linkedByUserName != null
                    ? UserAccountRef.TryBuildSafe(linkedByUserName.Value, linkedByUserId.Value)
                    : FSharpOption<UserAccountRef>.None;

            var userGroupId = UserGroupId.FromString(columns.GetColumn<string>("UserGroupId"));

            // The record carries two separate versions, RowVersion and DocumentRev, and each is
            // parsed on its own with DocumentVersion.FromString.
            return new Models.IdentitiesEntities.UserGroupEntity(userGroupId,
                                  columns.GetColumn<string>("DisplayName"),
                                  IdPId.FromString(columns.GetColumn<string>("IdpId")),
                                  columns.GetColumn<string>("ExtGroupObjectId"),
                                  columns.GetColumnOption<string>("ExtGroupPrincipalName"),
                                  validatableState,
                                  columns.GetColumnOption<string>("Notes"),
                                  DocumentVersion.FromString(columns.GetColumn<string>("RowVersion")),
                                  DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("LastUpdated")),
                                  DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("CreatedOn")),
                                  linkedUserRef,
                                  DocumentVersion.FromString(columns.GetColumn<string>("DocumentRev")));
        }

        /// <summary>
        /// Runs the same steps as mapEntity, but the fields are already typed. Options such as
        /// ExtGroupPrincipalName and Notes, and the dates LastUpdated and CreatedOn, pass through
        /// without conversion.
        /// </summary>
        public static Models.IdentitiesEntities.UserGroupEntity mapEntityNativeRepresentation(byte[] validationKey, Models.IdentitiesEntities.UserGroupEntityNativeRepresentation identity)
        {
            var builder =
                new UserGroupSignatureBuilder(validationKey).FillFields(identity);

            var signVerified =
                builder.IsSignatureValid(identity.Signature);

            var state = UserGroupState.FromDbString(identity.State);

            var validatableState = signVerified
                ? UserGroupValidatableState.NewVerified(state)
                : UserGroupValidatableState.NewIllegal(state);

            var linkedByUserId = identity.LinkedByUserId;
            var linkedByUserName = identity.LinkedByUserName;
            // Follows the same rule as the row path: both options must be non-null before
            // TryBuildSafe is tried.
            var linkedUserRef =
                linkedByUserId != null && linkedByUserName != null
                    ? UserAccountRef.TryBuildSafe(linkedByUserName.Value, linkedByUserId.Value)
                    : FSharpOption<UserAccountRef>.None;

            var userGroupId = UserGroupId.FromString(identity.UserGroupId);

            return new Models.IdentitiesEntities.UserGroupEntity(userGroupId,
                                  identity.DisplayName,
                                  IdPId.FromString(identity.IdpId),
                                  identity.ExtGroupObjectId,
                                  identity.ExtGroupPrincipalName,
                                  validatableState,
                                  identity.Notes,
                                  DocumentVersion.FromString(identity.RowVersion),
                                  identity.LastUpdated,
                                  identity.CreatedOn,
                                  linkedUserRef,
                                  DocumentVersion.FromString(identity.DocumentRev)
                                  );
        }
    }
}
