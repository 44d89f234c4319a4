/*
 * Builds UserAccountEntity values either from a raw SqlEntity row or from an already-read native
 * representation, and converts the comma-separated identity provider list in both directions. Both
 * mapping paths run in the same order. They fill a UserAccountSignatureBuilder from the record,
 * check it against the stored signature, wrap the account state as Verified or Illegal by that
 * result, then parse the remaining fields. The SqlEntity path converts Unix-millisecond columns to
 * dates itself. The native path passes its date fields through unchanged.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Util;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public static class UserAccountEntityMapper
    {
        /// <summary>
        /// Works on fields already read into a UserAccountEntityNativeRepresentation. Options and
        /// dates such as FullName, Email, Notes, LastUpdated and LastSignin therefore go to the
        /// entity unchanged, with no column conversion.
        /// </summary>
        public static UserAccountEntity mapEntityNativeRepresentation(byte[] validationKey, UserAccountEntityNativeRepresentation user)
        {
            var builder =
                new UserAccountSignatureBuilder(validationKey).FillFields(user);

            var signVerified =
                builder.IsSignatureValid(user.Signature);

            var accState =
                UserAccountState.FromDbString(user.State);
            var validatableState = signVerified
                ? UserAccountValidatableState.NewVerified(accState)
                : UserAccountValidatableState.NewIllegal(accState);

            // Both mapping paths always set the kind to Regular, and no column is read for it.
            var userKind =
                UserKind.Regular;
            var userId =
                UserId.FromString(user.Id);
            var userName =
                UserName.FromString(user.UserName);

            return new UserAccountEntity(userId, user.FullName, user.Email, userName, validatableState, user.Notes,
                            user.LastUpdated, DocumentVersion.FromString(user.RowVersion), mapIdentityProvidersList(user.IdentityProviders),
                            UserPermissionConfiguration.FromStringSafe(user.PermissionsXml), user.LastSignin, userKind);
        }

        /// <summary>
        /// Casts the row to IColumnHolder to read typed columns. Nullable columns come back as F#
        /// options, and the LastSignin option goes through DbUtilsModule.mapDateUnixEpochOption
        /// before reaching the entity.
        /// </summary>
        public static UserAccountEntity mapEntity(byte[] validationKey, SqlEntity user)
        {
            var columns = (IColumnHolder)user;
            var builder =
                new UserAccountSignatureBuilder(validationKey).FillFields(user);

            var signVerified =
                builder.IsSignatureValid(columns.GetColumn<string>("Signature"));

            var accState =
                UserAccountState.FromDbString(columns.GetColumn<string>("State"));
            var validatableState = signVerified
                ? UserAccountValidatableState.NewVerified(accState)
                : UserAccountValidatableState.NewIllegal(accState);

            var userKind =
                UserKind.Regular;
            var userId =
                UserId.FromString(columns.GetColumn<string>("Id"));
            var userName =
                UserName.FromString(columns.GetColumn<string>("UserName"));

            return new UserAccountEntity(userId, columns.GetColumnOption<string>("FullName"), columns.GetColumnOption<string>("Email"), userName, validatableState, columns.GetColumnOption<string>("Notes"),
                                  DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("LastUpdated")),
                                  DocumentVersion.FromString(columns.GetColumn<string>("RowVersion")),
                                  mapIdentityProvidersList(columns.GetColumnOption<string>("IdentityProviders")),
                                  UserPermissionConfiguration.FromStringSafe(columns.GetColumn<string>("PermissionsXml")),
                                  DbUtilsModule.mapDateUnixEpochOption(columns.GetColumnOption<long>("LastSignin")),
                                  userKind);
        }

        /// <summary>
        /// A None option is null at runtime, so it yields an empty array. StringSplitOptions.None
        /// keeps empty entries, so "a,,b" gives three strings with an empty one in the middle, and
        /// each string is passed to IdPId.FromString; "a,b" gives two ids.
        /// </summary>
        public static IdPId[] mapIdentityProvidersList(FSharpOption<string> rawString)
        {
            var idpIdStringsRow =
                rawString != null
                    ? rawString.Value.Split(",", StringSplitOptions.None)
                    : Array.Empty<string>();

            return idpIdStringsRow
                .Select(IdPId.FromString)
                .ToArray();
        }

        /// <summary>
        /// Inverse of mapIdentityProvidersList, using the same comma, so ids whose _id values are a
        /// and b join to "a,b". An empty array joins to an empty string, and that string is handed
        /// to OptionExt.SomeIfNotNullOrEmptyString.
        /// </summary>
        public static FSharpOption<string> joinIdentityProvidersList(IdPId[] idPIds)
        {
            var delimiter = ",";
            return OptionExt.SomeIfNotNullOrEmptyString(
                string.Join(delimiter, idPIds.Select(x => x._id).ToArray()));
        }
    }
}
