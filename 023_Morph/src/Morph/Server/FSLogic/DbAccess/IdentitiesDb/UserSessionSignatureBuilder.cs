using FSharp.Data.Sql.Common;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// Builds the signature input of a sessions table row; the field list and order must stay in
    /// step with the writer (UserSessionsRepository), or valid rows stop verifying.
    /// </summary>
    public sealed class UserSessionSignatureBuilder : SignatureBuilder
    {
        public UserSessionSignatureBuilder(byte[] key) : base(key)
        {
        }

        public SignatureBuilder FillFields(SqlEntity session)
        {
            var columns = (IColumnHolder)session;
            return this.AddField("UserSessionId", columns.GetColumn<string>("UserSessionId"))
                .AddField("UserId", columns.GetColumn<string>("UserId"))
                .AddField("UserLoginId", columns.GetColumnOption<string>("UserLoginId"))
                .AddField("IdpId", columns.GetColumn<string>("IdpId"))
                .AddField("CreatedOn", columns.GetColumn<long>("CreatedOn"))
                .AddField("LastRenewal", columns.GetColumnOption<long>("LastRenewal"))
                .AddField("ValidTill", columns.GetColumn<long>("ValidTill"))
                .AddField("SessionDataXml", columns.GetColumn<string>("SessionDataXml"))
                .AddField("LastUpdated", columns.GetColumn<long>("LastUpdated"))
                .AddField("State", columns.GetColumn<string>("State"))
                .AddField("CloseReason", columns.GetColumnOption<string>("CloseReason"))
                .AddField("LastRenewalIp", columns.GetColumnOption<string>("LastRenewalIp"));
        }
    }
}
