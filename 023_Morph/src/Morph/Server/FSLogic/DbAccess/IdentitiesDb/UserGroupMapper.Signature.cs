using System;
using FSharp.Data.Sql.Common;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public static partial class UserGroupMapper
    {
        /// <summary>Signs the row as it stands and returns it.</summary>
        public static SqlEntity setSignature(byte[] validationKey, SqlEntity group)
        {
            group.SetColumn("Signature", new UserGroupSignatureBuilder(validationKey).FillFields(group).BuildSignature());
            return group;
        }

        /// <summary>Returns the row when its signature holds; a row changed outside the repository is not updated.</summary>
        public static SqlEntity failIfSignatureMismatch(byte[] validationKey, SqlEntity group)
        {
            var signature = ((IColumnHolder)group).GetColumn<string>("Signature");
            if (!new UserGroupSignatureBuilder(validationKey).FillFields(group).IsSignatureValid(signature))
                throw new Exception("User Group signature mismatch");
            return group;
        }
    }
}
