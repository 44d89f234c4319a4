using FSharp.Data.Sql.Common;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The fields of a role row that its signature covers: every column but the signature, so that a
    /// change made outside the repository marks the role illegal.
    /// </summary>
    public sealed class RoleSignatureBuilder : SignatureBuilder
    {
        public RoleSignatureBuilder(byte[] key) : base(key)
        {
        }

        public SignatureBuilder FillFields(SqlEntity role)
        {
            var columns = (IColumnHolder)role;
            return this.AddField("RoleId", columns.GetColumn<string>("RoleId"))
                .AddField("RoleName", columns.GetColumn<string>("RoleName"))
                .AddField("RoleNameNormalized", columns.GetColumn<string>("RoleNameNormalized"))
                .AddField("RoleType", columns.GetColumn<string>("RoleType"))
                .AddField("RoleKind", columns.GetColumn<string>("RoleKind"))
                .AddField("ResourceId", columns.GetColumn<string>("ResourceId"))
                .AddField("Scope", columns.GetColumn<string>("Scope"))
                .AddField("RolePermissionsXml", columns.GetColumn<string>("RolePermissionsXml"))
                .AddField("DocumentRev", columns.GetColumn<string>("DocumentRev"))
                .AddField("LastUpdated", columns.GetColumn<long>("LastUpdated"))
                .AddField("Notes", columns.GetColumnOption<string>("Notes"));
        }
    }
}
