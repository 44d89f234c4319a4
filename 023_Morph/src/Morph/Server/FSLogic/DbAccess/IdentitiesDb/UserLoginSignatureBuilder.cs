using FSharp.Data.Sql.Common;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The fields of a user login row that its signature covers: every column but the signature, so
    /// that a change made outside the repository marks the login illegal.
    /// </summary>
    public sealed class UserLoginSignatureBuilder : SignatureBuilder
    {
        public UserLoginSignatureBuilder(byte[] key) : base(key)
        {
        }

        public SignatureBuilder FillFields(SqlEntity login)
        {
            var columns = (IColumnHolder)login;
            return this.AddField("UserLoginId", columns.GetColumn<string>("UserLoginId"))
                .AddField("UserId", columns.GetColumn<string>("UserId"))
                .AddField("IdpId", columns.GetColumn<string>("IdpId"))
                .AddField("UserPrincipalName", columns.GetColumn<string>("UserPrincipalName"))
                .AddField("UserObjectId", columns.GetColumn<string>("UserObjectId"))
                .AddField("LinkType", columns.GetColumn<string>("LinkType"))
                .AddField("DeferredLinkObjectId", columns.GetColumnOption<string>("DeferredLinkObjectId"))
                .AddField("DeferredLinkObjectIdNormalized", columns.GetColumnOption<string>("DeferredLinkObjectIdNormalized"))
                .AddField("Notes", columns.GetColumnOption<string>("Notes"))
                .AddField("LastSignin", columns.GetColumnOption<long>("LastSignin"))
                .AddField("RowVersion", columns.GetColumn<string>("RowVersion"))
                .AddField("LastUpdated", columns.GetColumn<long>("LastUpdated"))
                .AddField("LinkedByUserId", columns.GetColumnOption<string>("LinkedByUserId"))
                .AddField("LinkedByUserName", columns.GetColumnOption<string>("LinkedByUserName"));
        }
    }
}
