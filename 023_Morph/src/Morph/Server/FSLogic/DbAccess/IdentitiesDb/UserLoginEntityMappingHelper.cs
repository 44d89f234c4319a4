/*
 * Turns a user login row into a UserLoginEntity, checking the row against its stored signature
 * with a UserLoginSignatureBuilder keyed by the caller's validation key. The signature outcome
 * marks the login Verified or Illegal rather than rejecting it. The LinkType column decides how
 * the external UserObjectId is typed.
 */
using System;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public static partial class UserLoginEntityMappingHelper
    {
        public static UserLoginEntity mapEntity(byte[] validationKey, SqlEntity userLogin)
        {
            var columns = (IColumnHolder)userLogin;
            var builder =
                new UserLoginSignatureBuilder(validationKey).FillFields(userLogin);

            var signVerified =
                builder.IsSignatureValid(columns.GetColumn<string>("Signature"));

            // The state is always Enabled here, since no state column is read. Only the signature
            // check separates Verified from Illegal.
            var loginState = UserLoginState.Enabled;
            var userId = UserId.FromString(columns.GetColumn<string>("UserId"));
            var userLoginId = UserLoginId.FromString(columns.GetColumn<string>("UserLoginId"));

            var validatableState = signVerified
                ? UserLoginValidatableState.NewVerified(loginState)
                : UserLoginValidatableState.NewIllegal(loginState);

            var loginTypeRaw = columns.GetColumn<string>("LinkType");
            UserLoginLinkType loginType;
            // The exact strings "Deferred" and "Strict" select the link kind. The same
            // UserObjectId column is then wrapped as a DeferredIdPObjectId or a StrictIdPObjectId
            // to match.
            switch (loginTypeRaw)
            {
                case "Deferred":
                    loginType = UserLoginLinkType.NewDeferred(DeferredIdPObjectId.FromString(columns.GetColumn<string>("UserObjectId")));
                    break;
                case "Strict":
                    loginType = UserLoginLinkType.NewStrict(StrictIdPObjectId.FromString(columns.GetColumn<string>("UserObjectId")));
                    break;
                // Any other LinkType, including a differently cased one, stops mapping with an
                // exception instead of producing an entity.
                default:
                    throw new Exception("Not supported UserLogin LinkType");
            }

            return new UserLoginEntity(userLoginId, userId, IdPId.FromString(columns.GetColumn<string>("IdpId")), columns.GetColumn<string>("UserPrincipalName"),
                                columns.GetColumnOption<string>("Notes"),
                                loginType,
                                DbUtilsModule.mapDateUnixEpochOption(columns.GetColumnOption<long>("LastSignin")),
                                validatableState);
        }
    }
}
