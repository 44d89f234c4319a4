using FSharp.Data.Sql.Common;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The fields of a user group row that its signature covers: every column but the signature and
    /// the search text, so that a change made outside the repository marks the row illegal.
    /// </summary>
    public sealed class UserGroupSignatureBuilder : SignatureBuilder
    {
        public UserGroupSignatureBuilder(byte[] key) : base(key)
        {
        }

        public SignatureBuilder FillFields(SqlEntity group)
        {
            var columns = (IColumnHolder)group;
            return this.AddField("UserGroupId", columns.GetColumn<string>("UserGroupId"))
                .AddField("DisplayName", columns.GetColumn<string>("DisplayName"))
                .AddField("NameNormalized", columns.GetColumn<string>("NameNormalized"))
                .AddField("IdpId", columns.GetColumn<string>("IdpId"))
                .AddField("ExtGroupObjectId", columns.GetColumn<string>("ExtGroupObjectId"))
                .AddField("ExtGroupPrincipalName", columns.GetColumnOption<string>("ExtGroupPrincipalName"))
                .AddField("State", columns.GetColumn<string>("State"))
                .AddField("Notes", columns.GetColumnOption<string>("Notes"))
                .AddField("RowVersion", columns.GetColumn<string>("RowVersion"))
                .AddField("LastUpdated", columns.GetColumn<long>("LastUpdated"))
                .AddField("CreatedOn", columns.GetColumn<long>("CreatedOn"))
                .AddField("LinkedByUserId", columns.GetColumnOption<string>("LinkedByUserId"))
                .AddField("LinkedByUserName", columns.GetColumnOption<string>("LinkedByUserName"))
                .AddField("DocumentRev", columns.GetColumn<string>("DocumentRev"));
        }

        public SignatureBuilder FillFields(UserGroupEntityNativeRepresentation group) =>
            this.AddField("UserGroupId", group.userGroupId)
                .AddField("DisplayName", group.displayName)
                .AddField("NameNormalized", group.nameNormalized)
                .AddField("IdpId", group.idpId)
                .AddField("ExtGroupObjectId", group.extGroupObjectId)
                .AddField("ExtGroupPrincipalName", group.extGroupPrincipalName)
                .AddField("State", group.state)
                .AddField("Notes", group.notes)
                .AddField("RowVersion", group.rowVersion)
                .AddField("LastUpdated", group.lastUpdated.ToUnixTimestampMilliseconds())
                .AddField("CreatedOn", group.createdOn.ToUnixTimestampMilliseconds())
                .AddField("LinkedByUserId", group.linkedByUserId)
                .AddField("LinkedByUserName", group.linkedByUserName)
                .AddField("DocumentRev", group.documentRev);
    }
}
