/*
 * Turns one database row of a role assignment into a RoleAssignmentsEntity. A signature is
 * computed from the row's fields with the given key and compared with the row's stored signature.
 * A failed check does not stop the mapping; it only decides whether the entity is marked Verified
 * or Illegal. Every other field is read by column name and parsed into its model type.
 */
namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb 
{
  using System;
  using Morph.Server.FSLogic;
  using Morph.Server.FSLogic.Models;
  using Morph.Server.FSLogic.Models.IdentitiesEntities;
  using Microsoft.FSharp.Core;

  [System.Serializable()]
  [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
  [Microsoft.FSharp.Core.AbstractClassAttribute()]
  public abstract class RoleAssignmentMapper
  {
    /// <summary>
    /// validationKey is used only for the signature check. identity is the raw row, and all values
    /// below come from it.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    public static Morph.Server.FSLogic.Models.IdentitiesEntities.RoleAssignmentsEntity mapEntity(byte[] validationKey, FSharp.Data.Sql.Common.SqlEntity identity)
    {
      {
        // FillFields loads the row's columns into the builder, and IsSignatureValid compares the
        // built result with the stored Signature column. A row whose signed values no longer match
        // that column therefore still maps, but as Illegal.
        var isSignatureValid = new RoleAssignmentSignatureBuilder(validationKey).FillFields(identity).IsSignatureValid(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("Signature"));
        // Scope is built from two required string columns, the Scope text and ResourceId, and both
        // are passed to RoleScope.FromDbString.
        var scope = Morph.Server.FSLogic.Models.IdentitiesEntities.RoleScope.FromDbString(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("Scope"), ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("ResourceId"));
        Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.UserId> userId;
        {
          var _variable = ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<string>("UserId");
          // A null FSharpOption is None, so an empty UserId column leaves userId as None. A
          // present value is parsed with UserId.FromString.
          if ((_variable) != null)
            {userId = FSharpOption<Morph.Server.FSLogic.Models.UserId>.Some(Morph.Server.FSLogic.Models.UserId.FromString(_variable.Value));}
          else
            {userId = null;}
        }

        Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.UserGroupId> groupId;
        {
          var _variable2 = ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<string>("GroupId");
          // Same pattern as UserId: an empty GroupId gives None, and a present one is parsed with
          // UserGroupId.FromString.
          if ((_variable2) != null)
            {groupId = FSharpOption<Morph.Server.FSLogic.Models.UserGroupId>.Some(Morph.Server.FSLogic.Models.UserGroupId.FromString(_variable2.Value));}
          else
            {groupId = null;}
        }

        // RoleIdentity takes AssignmentKind plus the raw optional UserId and GroupId strings, read
        // again here. The parsed userId and groupId are passed as separate arguments.
        // FirstlyAssignedOn and AssignedOn are read as long millisecond Unix timestamps.
        return new Morph.Server.FSLogic.Models.IdentitiesEntities.RoleAssignmentsEntity(Morph.Server.FSLogic.Models.RoleAssignmentId.FromString(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("RoleAssignmentId")), Morph.Server.FSLogic.Models.RoleId.FromString(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("RoleId")), scope, Morph.Server.FSLogic.Models.IdentitiesEntities.RoleIdentity.FromDbString(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<string>("AssignmentKind"), ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<string>("UserId"), ((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumnOption<string>("GroupId")), userId, groupId, Morph.CSContracts.Util.DateTimeUtil.FromUnixTimestampMilliseconds(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<long>("FirstlyAssignedOn")), Morph.CSContracts.Util.DateTimeUtil.FromUnixTimestampMilliseconds(((FSharp.Data.Sql.Common.IColumnHolder) identity).GetColumn<long>("AssignedOn")), isSignatureValid ? Morph.Server.FSLogic.Models.UserPermissions.EntityState.Verified : Morph.Server.FSLogic.Models.UserPermissions.EntityState.Illegal);
      }

    }

  }

}
