/*
 * Feeds the columns of a role assignment row into the signature logic inherited from
 * SignatureBuilder, so a caller can compare the row's current contents with its stored signature.
 */
using Microsoft.FSharp.Core;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// [omit]
    public sealed class RoleAssignmentSignatureBuilder : SignatureBuilder
    {
        public RoleAssignmentSignatureBuilder(byte[] key) : base(key)
        {
        }

        /// <summary>
        /// Reads nine columns from the row and adds each one under its own column name, chaining on
        /// the builder that AddField returns. UserId and GroupId are read as options because either
        /// may be absent, and both timestamps are read as long.
        /// </summary>
        public SignatureBuilder FillFields(SqlEntity identity)
        {
            var columns = (IColumnHolder)identity;
            return this.AddField("RoleAssignmentId", columns.GetColumn<string>("RoleAssignmentId"))
                .AddField("RoleId", columns.GetColumn<string>("RoleId"))
                .AddField("Scope", columns.GetColumn<string>("Scope"))
                .AddField("ResourceId", columns.GetColumn<string>("ResourceId"))
                .AddField("AssignmentKind", columns.GetColumn<string>("AssignmentKind"))
                .AddField("UserId", columns.GetColumnOption<string>("UserId"))
                .AddField("GroupId", columns.GetColumnOption<string>("GroupId"))
                .AddField("FirstlyAssignedOn", columns.GetColumn<long>("FirstlyAssignedOn"))
                .AddField("AssignedOn", columns.GetColumn<long>("AssignedOn"));
        }
    }
}
