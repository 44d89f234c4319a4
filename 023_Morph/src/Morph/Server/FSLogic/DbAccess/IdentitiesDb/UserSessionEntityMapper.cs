/*
 * Turns a user session row into a UserSessionEntity using the validation key, kek and crypto
 * helper given at construction. The row is first checked against its stored Signature. Its
 * SessionDataXml column is then decrypted with kek before being parsed. The remaining columns
 * become typed ids, dates and state, and the signature result is passed to the entity as a plain
 * flag rather than stopping the mapping.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public class UserSessionEntityMapper
    {
        internal readonly byte[] validationKey;
        internal readonly byte[] kek;
        internal readonly ICryptoUtil cryptoUtil;

        public UserSessionEntityMapper(byte[] validationKey, byte[] kek, ICryptoUtil cryptoUtil)
        {
            this.validationKey = validationKey;
            this.kek = kek;
            this.cryptoUtil = cryptoUtil;
        }

        public UserSessionEntity mapEntity(SqlEntity userSession)
        {
            var columns = (IColumnHolder)userSession;
            var builder =
                new UserSessionSignatureBuilder(validationKey).FillFields(userSession);

            // The builder is filled from the row as stored, before SessionDataXml is decrypted.
            var signVerified =
                builder.IsSignatureValid(columns.GetColumn<string>("Signature"));

            var sessionDataXmlEncrypted = columns.GetColumn<string>("SessionDataXml");

            // Decryption uses kek, not the validation key. The plaintext is handed only to
            // UserSessionPersistedData.FromDbString.
            var sessionDataXml = cryptoUtil.DecryptAes256StringSalted(sessionDataXmlEncrypted, kek);

            var userSessionId = UserSessionId.FromString(columns.GetColumn<string>("UserSessionId"));
            var userId = UserId.FromString(columns.GetColumn<string>("UserId"));
            var loginIdRaw = columns.GetColumnOption<string>("UserLoginId");
            // UserLoginId is optional. A None column, which is null, stays None; otherwise its
            // value is parsed into a UserLoginId.
            var loginId =
                loginIdRaw == null
                    ? FSharpOption<UserLoginId>.None
                    : FSharpOption<UserLoginId>.Some(UserLoginId.FromString(loginIdRaw.Value));

            // CreatedOn, ValidTill and LastUpdated are required Unix-millisecond columns.
            // LastRenewal is optional and goes through DbUtilsModule.mapDateUnixEpochOption.
            return new UserSessionEntity(userSessionId, userId, loginId, IdPId.FromString(columns.GetColumn<string>("IdpId")),
                                  DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("CreatedOn")),
                                  DbUtilsModule.mapDateUnixEpochOption(columns.GetColumnOption<long>("LastRenewal")),
                                  DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("ValidTill")),
                                  UserSessionPersistedData.FromDbString(sessionDataXml),
                                  DateTimeUtil.FromUnixTimestampMilliseconds(columns.GetColumn<long>("LastUpdated")),
                                  SessionState.FromDbString(columns.GetColumn<string>("State")),
                                  signVerified);
        }
    }
}
