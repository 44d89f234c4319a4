using System;
using FSharp.Data.Sql.Common;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public static partial class UserLoginEntityMappingHelper
    {
        /// <summary>Signs the row as it stands and returns it.</summary>
        public static SqlEntity setSignature(byte[] validationKey, SqlEntity userLogin)
        {
            userLogin.SetColumn("Signature", new UserLoginSignatureBuilder(validationKey).FillFields(userLogin).BuildSignature());
            return userLogin;
        }

        /// <summary>Returns the row when its signature holds; a row changed outside the repository is not updated.</summary>
        public static SqlEntity failIfSignatureMismatch(byte[] validationKey, SqlEntity userLogin)
        {
            var signature = ((IColumnHolder)userLogin).GetColumn<string>("Signature");
            if (!new UserLoginSignatureBuilder(validationKey).FillFields(userLogin).IsSignatureValid(signature))
                throw new Exception("User Login signature mismatch");
            return userLogin;
        }
    }
}
