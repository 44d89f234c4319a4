/*
 * Holds small function objects that keep captured arguments until a database scope is supplied,
 * then run identity lookups against that scope. Each class in AsyncUserLookups takes an
 * IIdentityManagementDbScope in Invoke and forwards its stored fields to
 * ExtLoginAndGroupsQueryService.tryFindUserAccount, and one of them also queries the user-group
 * repository in the same scope. ConstraintErrorMessageMatcher is an F# function value that tests a
 * constraint-error case against a stored exception's message, and UserIdSelector maps a user
 * account entity to its UserId. Fields must be assigned before Invoke is called, since nothing
 * here checks them.
 */
namespace AuthorizationStateMachines
{
  internal static class AsyncUserLookups
  {
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto), global::System.Runtime.CompilerServices.SpecialName, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class FindUserAndExtGroupsClosure
    {
      /// <summary>
      /// Service whose tryFindUserAccount performs the account lookup; the request below supplies
      /// its arguments, and the final flag is fixed to false.
      /// </summary>
      public global::Morph.Server.FSLogic.IdentityManagement.AggregatedQuery.ExtLoginAndGroupsQueryService @this;

      public global::Morph.Server.FSLogic.Models.UsersManagementModels.FindUserAndExtGroupsByObjectId request;

      /// <summary>
      /// Runs both queries against the one scope passed in and pairs the results. The user lookup
      /// runs first because C# evaluates constructor arguments left to right. The user result
      /// carries a failure as an Error value, while the group array comes straight from
      /// GetByObjectIds, so an exception there is not turned into a Result here.
      /// </summary>
      internal global::System.Tuple<global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Users.UserAccountWithLogin>, global::System.Exception>, global::Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity[]> Invoke(
        global::Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope dbScope
      ) => new global::System.Tuple<global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Users.UserAccountWithLogin>, global::System.Exception>, global::Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity[]>(
        @this.tryFindUserAccount(
          request.ftx,
          request.ftw,
          dbScope,
          request.ftv,
          false
        ),
        dbScope.UserGroupsRepository.GetByObjectIds(
          request.ftv,
          request.fty
        )
      );
    }

    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto), global::System.Runtime.CompilerServices.SpecialName, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class FindUserLoginClosure
    {
      public global::Morph.Server.FSLogic.IdentityManagement.AggregatedQuery.ExtLoginAndGroupsQueryService @this;

      public global::Morph.Server.FSLogic.Models.UsersManagementModels.FindUserLoginByObjectId request;

      /// <summary>
      /// Runs the same account lookup as the class above but skips the group query, taking its
      /// three arguments from a FindUserLoginByObjectId request.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Users.UserAccountWithLogin>, global::System.Exception> Invoke(
        global::Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope dbScope
      ) => this.@this.tryFindUserAccount(
        this.request.ftu,
        this.request.ftt,
        dbScope,
        this.request.fts,
        false
      );
    }

    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto), global::System.Runtime.CompilerServices.SpecialName, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class FindUserByIdPClosure
    {
      public global::Morph.Server.FSLogic.IdentityManagement.AggregatedQuery.ExtLoginAndGroupsQueryService @this;

      public global::Morph.Server.FSLogic.Models.IdPId idPId;

      public global::Morph.Server.FSLogic.Models.DeferredIdPObjectId deferredObjectId;

      /// <summary>
      /// Passes null as the first argument, which F# treats as None for an option, and wraps
      /// deferredObjectId in Some. This is the only lookup here that passes true as the last
      /// argument.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Users.UserAccountWithLogin>, global::System.Exception> Invoke(
        global::Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope dbScope
      ) => this.@this.tryFindUserAccount(null, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.DeferredIdPObjectId>.Some(this.deferredObjectId), dbScope, this.idPId,
        true
      );
    }
  }

  internal static class ConstraintErrorPredicates
  {
    [global::System.Serializable]
    internal sealed class ConstraintErrorMessageMatcher<TState> : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.IdentityManagement.Executors.ConstraintErrorCase<TState>, bool>
    {
      /// <summary>
      /// Exception whose Message is matched against each case passed to Invoke; if this is null,
      /// Invoke throws NullReferenceException.
      /// </summary>
      public global::System.Exception ex;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ConstraintErrorMessageMatcher(
        global::System.Exception ex
      ) => this.ex = ex;

      /// <summary>
      /// Returns whatever the case's MatchMessage reports for the stored message, so one instance
      /// can test many cases against the same exception.
      /// </summary>
      public override bool Invoke(
        global::Morph.Server.FSLogic.IdentityManagement.Executors.ConstraintErrorCase<TState> x
      ) => x.MatchMessage(this.ex.Message);
    }
  }

  internal static class UserAccountConverters
  {
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto), global::System.Runtime.CompilerServices.SpecialName, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class UserIdSelector
    {
      /// <summary>
      /// Reads the entity's eks field directly as the UserId; a null entity throws
      /// NullReferenceException.
      /// </summary>
      internal static global::Morph.Server.FSLogic.Models.UserId Invoke(
        global::Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity x
      ) => x.eks;
    }
  }
}
