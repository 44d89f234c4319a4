using FSharp.Data.Sql.Common;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The fields of a user account row that its signature covers: every column but the signature and
    /// the search text, so that a change made outside the repository marks the row illegal.
    /// </summary>
    public sealed class UserAccountSignatureBuilder : SignatureBuilder
    {
        public UserAccountSignatureBuilder(byte[] key) : base(key)
        {
        }

        public SignatureBuilder FillFields(SqlEntity user)
        {
            var columns = (IColumnHolder)user;
            return this.AddField("Id", columns.GetColumn<string>("Id"))
                .AddField("FullName", columns.GetColumnOption<string>("FullName"))
                .AddField("UserName", columns.GetColumn<string>("UserName"))
                .AddField("Email", columns.GetColumnOption<string>("Email"))
                .AddField("EmailNormalized", columns.GetColumnOption<string>("EmailNormalized"))
                .AddField("State", columns.GetColumn<string>("State"))
                .AddField("LastSignin", columns.GetColumnOption<long>("LastSignin"))
                .AddField("UserNameNormalized", columns.GetColumn<string>("UserNameNormalized"))
                .AddField("Notes", columns.GetColumnOption<string>("Notes"))
                .AddField("RowVersion", columns.GetColumn<string>("RowVersion"))
                .AddField("DocumentRev", columns.GetColumn<string>("DocumentRev"))
                .AddField("LastUpdated", columns.GetColumn<long>("LastUpdated"))
                .AddField("IdentityProviders", columns.GetColumnOption<string>("IdentityProviders"))
                .AddField("PermissionsXml", columns.GetColumn<string>("PermissionsXml"));
        }

        public SignatureBuilder FillFields(UserAccountEntityNativeRepresentation user) =>
            this.AddField("Id", user.Id)
                .AddField("FullName", user.FullName)
                .AddField("UserName", user.UserName)
                .AddField("Email", user.Email)
                .AddField("EmailNormalized", user.EmailNormalized)
                .AddField("State", user.State)
                .AddField("LastSignin", user.LastSignin == null ? null : Microsoft.FSharp.Core.FSharpOption<long>.Some(user.LastSignin.Value.ToUnixTimestampMilliseconds()))
                .AddField("UserNameNormalized", user.UserNameNormalized)
                .AddField("Notes", user.Notes)
                .AddField("RowVersion", user.RowVersion)
                .AddField("DocumentRev", user.DocumentRev)
                .AddField("LastUpdated", user.LastUpdated.ToUnixTimestampMilliseconds())
                .AddField("IdentityProviders", user.IdentityProviders)
                .AddField("PermissionsXml", user.PermissionsXml);
    }
}
