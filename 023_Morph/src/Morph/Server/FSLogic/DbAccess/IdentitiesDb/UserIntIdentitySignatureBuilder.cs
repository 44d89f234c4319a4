/*
 * Feeds the columns of an internal user identity row into the inherited SignatureBuilder so the
 * row can be checked against its stored signature. The columns cover the password hash, the logon
 * counter and the sign-in and lockout timestamps.
 */
using Microsoft.FSharp.Core;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public sealed class UserIntIdentitySignatureBuilder : SignatureBuilder
    {
        public UserIntIdentitySignatureBuilder(byte[] key) : base(key)
        {
        }

        /// <summary>
        /// Adds eleven columns under their column names. BadLogonCount is read as a required long.
        /// The password-set, lockout and sign-in times, the set-by user fields and Notes are read
        /// as options because the row may lack them. DocumentRev is included too, so a new revision
        /// changes what the builder receives.
        /// </summary>
        public SignatureBuilder FillFields(SqlEntity identity)
        {
            var columns = (IColumnHolder)identity;
            return this.AddField("UserId", columns.GetColumn<string>("UserId"))
                .AddField("PasswordHash", columns.GetColumn<string>("PasswordHash"))
                .AddField("BadLogonCount", columns.GetColumn<long>("BadLogonCount"))
                .AddField("LastPasswordSet", columns.GetColumnOption<long>("LastPasswordSet"))
                .AddField("LastPasswordSetByUserId", columns.GetColumnOption<string>("LastPasswordSetByUserId"))
                .AddField("LastPasswordSetByUserName", columns.GetColumnOption<string>("LastPasswordSetByUserName"))
                .AddField("AccountLockoutTime", columns.GetColumnOption<long>("AccountLockoutTime"))
                .AddField("LastSignin", columns.GetColumnOption<long>("LastSignin"))
                .AddField("LastFailedSigninAttempt", columns.GetColumnOption<long>("LastFailedSigninAttempt"))
                .AddField("Notes", columns.GetColumnOption<string>("Notes"))
                .AddField("DocumentRev", columns.GetColumn<string>("DocumentRev"));
        }
    }
}
