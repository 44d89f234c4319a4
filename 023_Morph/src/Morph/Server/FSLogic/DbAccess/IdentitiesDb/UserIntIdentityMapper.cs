/*
 * Turns one database row of a user's internal identity into an IntIdentityEntity. The row's
 * signature is checked with the given key, and the result wraps the login state as Verified or
 * Illegal rather than rejecting the row. Optional dates are passed through mapDateUnixEpochOption.
 * Who last set the password is kept only when both the id and the name columns are filled.
 */
namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb 
{
  using System;
  using Morph.Server.FSLogic.Models;
  using Microsoft.FSharp.Core;
  using Morph.Server.FSLogic;
  using Morph.Server.FSLogic.Models.IdentitiesEntities;

  [System.Serializable()]
  [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
  [Microsoft.FSharp.Core.AbstractClassAttribute()]
  public abstract class UserIntIdentityMapper
  {
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    public static Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity mapEntity(byte[] validationKey, FSharp.Data.Sql.Common.SqlEntity identity)
    {
      {
        // The builder is filled from this row and compared with its Signature column using
        // validationKey, the same way as for role assignments.
        var isSignatureValid = new UserIntIdentitySignatureBuilder(validationKey).FillFields(identity).IsSignatureValid(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("Signature"));
        // The login state is always Enabled here; only its Verified or Illegal wrapper depends on
        // the signature.
        var userLoginState = Morph.Server.FSLogic.Models.UserLoginState.Enabled;
        Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.UserAccountRef> userAccountRef;
        {
          var _variable = ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<string>("LastPasswordSetByUserId");
          var _variable2 = ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<string>("LastPasswordSetByUserName");
          // LastPasswordSetByUserId and LastPasswordSetByUserName must both be present to build a
          // UserAccountRef. If only the id is set and the name is missing, or the id is missing,
          // the reference is None.
          if ((_variable) != null)
            {
              var userId = _variable;
              if ((_variable2) != null)
                {
                  var userName = _variable2;
                  userAccountRef = FSharpOption<Morph.Server.FSLogic.Models.UserAccountRef>.Some(Morph.Server.FSLogic.Models.UserAccountRef.NewUserAccountRef(Morph.Server.FSLogic.Models.UserName.FromString(userName.Value), Morph.Server.FSLogic.Models.UserId.FromString(userId.Value)));
                }
              else
                {userAccountRef = null;}
            }
          else
            {userAccountRef = null;}
        }

        // BadLogonCount is stored as a long and narrowed to int by a cast. LastPasswordSet,
        // AccountLockoutTime, LastSignin and LastFailedSigninAttempt are optional columns, read as
        // options of long before date mapping.
        return new Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity(Morph.Server.FSLogic.Models.UserId.FromString(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("UserId")), ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("PasswordHash"), (int)((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<long>("BadLogonCount"), DbUtilsModule.mapDateUnixEpochOption(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<long>("LastPasswordSet")), userAccountRef, DbUtilsModule.mapDateUnixEpochOption(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<long>("AccountLockoutTime")), DbUtilsModule.mapDateUnixEpochOption(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<long>("LastSignin")), DbUtilsModule.mapDateUnixEpochOption(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<long>("LastFailedSigninAttempt")), isSignatureValid ? Morph.Server.FSLogic.Models.UserLoginValidatableState.NewVerified(userLoginState) : Morph.Server.FSLogic.Models.UserLoginValidatableState.NewIllegal(userLoginState));
      }

    }

  }

}
